using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IResprjPriorityCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? Weight { get; set; }
}

internal class ResprjPriorityCl : KeyedEntity, IResprjPriorityCl
{
    public long? IsnLclassif { get; set; }

    public long? Weight { get; set; }
}
