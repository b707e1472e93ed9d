using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDosStatusCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? ClearCabinet { get; set; }

    long? Weight { get; set; }

    string ClassifName { get; set; }

    string Note { get; set; }

    long? Protected { get; set; }

    long? Deleted { get; set; }
}

internal class DosStatusCl : KeyedEntity, IDosStatusCl
{
    [Key]
    public long? IsnLclassif { get; set; }

    public long? ClearCabinet { get; set; }

    public long? Weight { get; set; }

    public string ClassifName { get; set; }

    public string Note { get; set; }

    public long? Protected { get; set; }

    public long? Deleted { get; set; }
}
