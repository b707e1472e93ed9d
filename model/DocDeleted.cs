using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDocDeleted : IKeyedEntity
{
    long IsnDoc { get; set; }
}

internal class DocDeleted : KeyedEntity, IDocDeleted
{
    [Key]
    public long IsnDoc { get; set; }
}
