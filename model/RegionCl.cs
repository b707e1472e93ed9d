using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRegionCl : IKeyedEntity
{
    long? IsnNode { get; set; }

    string Due { get; set; }
}

internal class RegionCl : KeyedEntity, IRegionCl
{
    [Key]
    public long? IsnNode { get; set; }

    public string Due { get; set; }
}
