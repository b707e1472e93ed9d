using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IEvntSubscription : IKeyedEntity
{
    long? IsnSubscription { get; set; }
}

internal class EvntSubscription : KeyedEntity, IEvntSubscription
{
    [Key]
    public long? IsnSubscription { get; set; }
}
