using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefSend : IKeyedEntity
{
    long? IsnRefDoc { get; set; }

    long? IsnRefSend { get; set; }

    long? Ordernum { get; set; }

    long? IsnReestr { get; set; }

    IDocRc DocRc { get; set; }
}

internal class RefSend : KeyedEntity, IRefSend
{
    public long? IsnRefDoc { get; set; }

    [Key]
    public long? IsnRefSend { get; set; }

    public long? Ordernum { get; set; }

    public long? IsnReestr { get; set; }

    [ForeignKey(nameof(IsnRefDoc))]
    public DocRc DocRc { get; set; }

    IDocRc IRefSend.DocRc { get => DocRc; set => DocRc = (DocRc)value; }
}
