using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDocSign : IKeyedEntity
{
    long? IsnDoc { get; set; }

    long? IsnDocSign { get; set; }

    long? Ordernum { get; set; }

    IDocRc DocRc { get; set; }
}

internal class DocSign : KeyedEntity, IDocSign
{
    public long? IsnDoc { get; set; }

    [Key]
    public long? IsnDocSign { get; set; }

    public long? Ordernum { get; set; }

    [ForeignKey(nameof(IsnDoc))]
    public DocRc DocRc { get; set; }

    IDocRc IDocSign.DocRc { get => DocRc; set => DocRc = (DocRc)value; }
}
