using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface INtfyIndSubscription : IKeyedEntity
{
    long? IsnUser { get; set; }
}

[Display(Name = "NtfyIndSubscription_name", ResourceType = typeof(Resources))]
internal class NtfyIndSubscription : KeyedEntity, INtfyIndSubscription
{
    [Display(Name = "NtfyIndSubscription_IsnUser_name", ResourceType = typeof(Resources))]
    public long? IsnUser { get; set; }
}
