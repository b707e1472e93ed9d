using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IWapiSession : IKeyedEntity
{
    long Uisn { get; set; }
}

[Display(Name = "WapiSession_name", ResourceType = typeof(Resources))]
internal class WapiSession : KeyedEntity, IWapiSession
{
    [Display(Name = "WapiSession_Uisn_name", ResourceType = typeof(Resources))]
    [Key]
    public long Uisn { get; set; }
}
