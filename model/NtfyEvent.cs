using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface INtfyEvent : IKeyedEntity
{
    long? IsnEvent { get; set; }
}

internal class NtfyEvent : KeyedEntity, INtfyEvent
{
    public long? IsnEvent { get; set; }
}
