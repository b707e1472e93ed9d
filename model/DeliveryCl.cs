using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDeliveryCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? Weight { get; set; }

    long? Deleted { get; set; }

    string ClassifName { get; set; }

    long? Protected { get; set; }
}

internal class DeliveryCl : KeyedEntity, IDeliveryCl
{
    [Key]
    public long? IsnLclassif { get; set; }

    public long? Weight { get; set; }

    public long? Deleted { get; set; }

    public string ClassifName { get; set; }

    public long? Protected { get; set; }
}
