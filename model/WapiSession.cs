using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IWapiSession : IKeyedEntity
{
    long Uisn { get; set; }
}

internal class WapiSession : KeyedEntity, IWapiSession
{
    [Key]
    public long Uisn { get; set; }
}
