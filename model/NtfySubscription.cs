using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface INtfySubscription : IKeyedEntity
{
    long? IsnSubscription { get; set; }
}

[Display(Name = "NtfySubscription_name", ResourceType = typeof(Resources))]
internal class NtfySubscription : KeyedEntity, INtfySubscription
{
    [Display(Name = "NtfySubscription_IsnSubscription_name", ResourceType = typeof(Resources))]
    public long? IsnSubscription { get; set; }
}
