/*
 * Maps a subscription entry that holds only its key, IsnSubscription, whose name matches the
 * IsnSubscription value each EvntQueueItem carries.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IEvntSubscription : IKeyedEntity
{
    long? IsnSubscription { get; set; }
}

[Display(Name = "EvntSubscription_name", ResourceType = typeof(Resources))]
internal class EvntSubscription : KeyedEntity, IEvntSubscription
{
    [Display(Name = "EvntSubscription_IsnSubscription_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnSubscription { get; set; }
}
