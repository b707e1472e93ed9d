using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRubricCl : IKeyedEntity
{
    long? IsnNode { get; set; }

    string Due { get; set; }
}

internal class RubricCl : KeyedEntity, IRubricCl
{
    [Key]
    public long? IsnNode { get; set; }

    public string Due { get; set; }
}
