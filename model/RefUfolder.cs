using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefUfolder : IKeyedEntity
{
    long? IsnRefUfolder { get; set; }
}

internal class RefUfolder : KeyedEntity, IRefUfolder
{
    [Key]
    public long? IsnRefUfolder { get; set; }
}
