using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface INomenklCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? Weight { get; set; }
}

internal class NomenklCl : KeyedEntity, INomenklCl
{
    public long? IsnLclassif { get; set; }

    public long? Weight { get; set; }
}
