using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefLetter : IKeyedEntity
{
    long? IsnRefLetter { get; set; }

    long? IsnDocInp { get; set; }

    long? Ordernum { get; set; }

    IDocRc DocRc { get; set; }
}

internal class RefLetter : KeyedEntity, IRefLetter
{
    [Key]
    public long? IsnRefLetter { get; set; }

    public long? IsnDocInp { get; set; }

    public long? Ordernum { get; set; }

    [ForeignKey(nameof(IsnDocInp))]
    public DocRc DocRc { get; set; }

    IDocRc IRefLetter.DocRc { get => DocRc; set => DocRc = (DocRc)value; }
}
