using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefVisa : IKeyedEntity
{
    long? IsnRefVisa { get; set; }

    long? IsnDocOut { get; set; }

    long? Ordernum { get; set; }

    IDocRc DocRc { get; set; }
}

internal class RefVisa : KeyedEntity, IRefVisa
{
    [Key]
    public long? IsnRefVisa { get; set; }

    public long? IsnDocOut { get; set; }

    public long? Ordernum { get; set; }

    [ForeignKey(nameof(IsnDocOut))]
    public DocRc DocRc { get; set; }

    IDocRc IRefVisa.DocRc { get => DocRc; set => DocRc = (DocRc)value; }
}
