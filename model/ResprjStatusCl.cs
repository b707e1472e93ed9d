using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IResprjStatusCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? Weight { get; set; }
}

internal class ResprjStatusCl : KeyedEntity, IResprjStatusCl
{
    public long? IsnLclassif { get; set; }

    public long? Weight { get; set; }
}
