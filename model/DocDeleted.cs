using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDocDeleted : IKeyedEntity
{
    long IsnDoc { get; set; }

    string DueDocgroup { get; set; }

    string FreeNum { get; set; }

    DateTime? DocDate { get; set; }
}

internal class DocDeleted : KeyedEntity, IDocDeleted
{
    [Key]
    public long IsnDoc { get; set; }

    public string DueDocgroup { get; set; }

    public string FreeNum { get; set; }

    public DateTime? DocDate { get; set; }
}
