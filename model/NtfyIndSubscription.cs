using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface INtfyIndSubscription : IKeyedEntity
{
    long? IsnUser { get; set; }
}

internal class NtfyIndSubscription : KeyedEntity, INtfyIndSubscription
{
    public long? IsnUser { get; set; }
}
