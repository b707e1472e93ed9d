using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRubricCl : IKeyedEntity
{
    long? IsnNode { get; set; }

    string Due { get; set; }

    long? IsnHighNode { get; set; }

    long? Weight { get; set; }

    long? Deleted { get; set; }
}

internal class RubricCl : KeyedEntity, IRubricCl
{
    [Key]
    public long? IsnNode { get; set; }

    public string Due { get; set; }

    public long? IsnHighNode { get; set; }

    public long? Weight { get; set; }

    public long? Deleted { get; set; }
}
