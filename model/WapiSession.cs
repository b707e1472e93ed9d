/*
 * Maps a session row keyed by IslSid that carries a non-nullable Uisn, an App string and a DbSpid
 * string, with no navigations.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IWapiSession : IKeyedEntity
{
    long Uisn { get; set; }

    string App { get; set; }

    long? IslSid { get; set; }

    string DbSpid { get; set; }
}

[Display(Name = "WapiSession_name", ResourceType = typeof(Resources))]
internal class WapiSession : KeyedEntity, IWapiSession
{
    /// <summary>
    /// Uisn is a plain long, so it is 0 on a new object until set, while the key IslSid is
    /// nullable.
    /// </summary>
    [Display(Name = "WapiSession_Uisn_name", ResourceType = typeof(Resources))]
    public long Uisn { get; set; }

    [Display(Name = "WapiSession_App_name", ResourceType = typeof(Resources))]
    public string App { get; set; }

    [Display(Name = "WapiSession_IslSid_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IslSid { get; set; }

    [Display(Name = "WapiSession_DbSpid_name", ResourceType = typeof(Resources))]
    public string DbSpid { get; set; }
}
