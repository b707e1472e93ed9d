using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface INtfySubscription : IKeyedEntity
{
    long? IsnSubscription { get; set; }
}

internal class NtfySubscription : KeyedEntity, INtfySubscription
{
    public long? IsnSubscription { get; set; }
}
