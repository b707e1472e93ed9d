using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDeliveryCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? Weight { get; set; }

    long? Deleted { get; set; }
}

internal class DeliveryCl : KeyedEntity, IDeliveryCl
{
    public long? IsnLclassif { get; set; }

    public long? Weight { get; set; }

    public long? Deleted { get; set; }
}
