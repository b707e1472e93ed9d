using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefCorresp : IKeyedEntity
{
    long? IsnRefCorresp { get; set; }

    long? CorrespKind { get; set; }

    long? IsnDocInp { get; set; }

    long? Ordernum { get; set; }

    IDocRc DocRc { get; set; }
}

internal class RefCorresp : KeyedEntity, IRefCorresp
{
    [Key]
    public long? IsnRefCorresp { get; set; }

    public long? CorrespKind { get; set; }

    public long? IsnDocInp { get; set; }

    public long? Ordernum { get; set; }

    [ForeignKey(nameof(IsnDocInp))]
    public DocRc DocRc { get; set; }

    IDocRc IRefCorresp.DocRc { get => DocRc; set => DocRc = (DocRc)value; }
}
