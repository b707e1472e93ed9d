using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IWapiSessionStore : IKeyedEntity
{
    string ValueId { get; set; }

    long? IslSid { get; set; }

    string Value { get; set; }
}

internal class WapiSessionStore : KeyedEntity, IWapiSessionStore
{
    public string ValueId { get; set; }

    public long? IslSid { get; set; }

    public string Value { get; set; }
}
