using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDosStatusCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? ClearCabinet { get; set; }

    long? Weight { get; set; }
}

internal class DosStatusCl : KeyedEntity, IDosStatusCl
{
    public long? IsnLclassif { get; set; }

    public long? ClearCabinet { get; set; }

    public long? Weight { get; set; }
}
