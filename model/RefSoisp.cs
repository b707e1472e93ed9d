using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefSoisp : IKeyedEntity
{
    long? IsnRefSoisp { get; set; }

    long? IsnDocOut { get; set; }

    long? Ordernum { get; set; }

    IDocRc DocRc { get; set; }
}

internal class RefSoisp : KeyedEntity, IRefSoisp
{
    [Key]
    public long? IsnRefSoisp { get; set; }

    public long? IsnDocOut { get; set; }

    public long? Ordernum { get; set; }

    [ForeignKey(nameof(IsnDocOut))]
    public DocRc DocRc { get; set; }

    IDocRc IRefSoisp.DocRc { get => DocRc; set => DocRc = (DocRc)value; }
}
