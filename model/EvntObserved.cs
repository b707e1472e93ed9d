/*
 * Maps an entry keyed by IsnEvntObserved that holds the string ObjectId of an object. Unlike
 * EvntFeed and EvntQueueItem, it carries no KindObject beside that id.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IEvntObserved : IKeyedEntity
{
    long? IsnEvntObserved { get; set; }

    string ObjectId { get; set; }
}

[Display(Name = "EvntObserved_name", ResourceType = typeof(Resources))]
internal class EvntObserved : KeyedEntity, IEvntObserved
{
    [Display(Name = "EvntObserved_IsnEvntObserved_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnEvntObserved { get; set; }

    [Display(Name = "EvntObserved_ObjectId_name", ResourceType = typeof(Resources))]
    public string ObjectId { get; set; }
}
