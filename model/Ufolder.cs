using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUfolder : IKeyedEntity
{
    long? IsnUser { get; set; }

    long? IsnRefUfolder { get; set; }
}

internal class Ufolder : KeyedEntity, IUfolder
{
    public long? IsnUser { get; set; }

    [Key]
    public long? IsnRefUfolder { get; set; }
}
