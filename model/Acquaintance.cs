using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IAcquaintance : IKeyedEntity
{
    long? IsnAcquaintance { get; set; }

    long? IsnDoc { get; set; }

    long? Ordernum { get; set; }

    IDocRc DocRc { get; set; }
}

internal class Acquaintance : KeyedEntity, IAcquaintance
{
    [Key]
    public long? IsnAcquaintance { get; set; }

    public long? IsnDoc { get; set; }

    public long? Ordernum { get; set; }

    [ForeignKey(nameof(IsnDoc))]
    public DocRc DocRc { get; set; }

    IDocRc IAcquaintance.DocRc { get => DocRc; set => DocRc = (DocRc)value; }
}
