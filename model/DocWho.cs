using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDocWho : IKeyedEntity
{
    long? IsnDoc { get; set; }

    long? IsnDocWho { get; set; }

    long? Ordernum { get; set; }

    IDocRc DocRc { get; set; }
}

internal class DocWho : KeyedEntity, IDocWho
{
    public long? IsnDoc { get; set; }

    [Key]
    public long? IsnDocWho { get; set; }

    public long? Ordernum { get; set; }

    [ForeignKey(nameof(IsnDoc))]
    public DocRc DocRc { get; set; }

    IDocRc IDocWho.DocRc { get => DocRc; set => DocRc = (DocRc)value; }
}
