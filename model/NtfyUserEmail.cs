using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface INtfyUserEmail : IKeyedEntity
{
    long? IsnUser { get; set; }
}

internal class NtfyUserEmail : KeyedEntity, INtfyUserEmail
{
    public long? IsnUser { get; set; }
}
