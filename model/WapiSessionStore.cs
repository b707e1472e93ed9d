/*
 * Maps one stored value of a session as three plain fields: ValueId, IslSid and Value.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IWapiSessionStore : IKeyedEntity
{
    string ValueId { get; set; }

    long? IslSid { get; set; }

    string Value { get; set; }
}

[Display(Name = "WapiSessionStore_name", ResourceType = typeof(Resources))]
internal class WapiSessionStore : KeyedEntity, IWapiSessionStore
{
    [Display(Name = "WapiSessionStore_ValueId_name", ResourceType = typeof(Resources))]
    public string ValueId { get; set; }

    /// <summary>
    /// IslSid has the same name as the key of WapiSession, but no navigation here ties the two rows
    /// together.
    /// </summary>
    [Display(Name = "WapiSessionStore_IslSid_name", ResourceType = typeof(Resources))]
    public long? IslSid { get; set; }

    [Display(Name = "WapiSessionStore_Value_name", ResourceType = typeof(Resources))]
    public string Value { get; set; }
}
