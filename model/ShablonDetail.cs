using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IShablonDetail : IKeyedEntity
{
    long? IsnShablonDetail { get; set; }

    string Element { get; set; }

    string ConstrType { get; set; }

    long? IsnLclassif { get; set; }
}

internal class ShablonDetail : KeyedEntity, IShablonDetail
{
    [Key]
    public long? IsnShablonDetail { get; set; }

    public string Element { get; set; }

    public string ConstrType { get; set; }

    public long? IsnLclassif { get; set; }
}
