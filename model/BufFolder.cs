using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IBufFolder : IKeyedEntity
{
    long? KindFolder { get; set; }

    string Name { get; set; }

    long? IsnFolder { get; set; }

    long? Weight { get; set; }
}

internal class BufFolder : KeyedEntity, IBufFolder
{
    public long? KindFolder { get; set; }

    public string Name { get; set; }

    [Key]
    public long? IsnFolder { get; set; }

    public long? Weight { get; set; }
}
