using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface INtfyUserEmail : IKeyedEntity
{
    long? IsnUser { get; set; }

    long? IsnNtfyUserEmail { get; set; }

    long? Weight { get; set; }
}

internal class NtfyUserEmail : KeyedEntity, INtfyUserEmail
{
    public long? IsnUser { get; set; }

    [Key]
    public long? IsnNtfyUserEmail { get; set; }

    public long? Weight { get; set; }
}
