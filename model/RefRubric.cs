using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefRubric : IKeyedEntity
{
    long? IsnRefRubric { get; set; }

    IArRubricValue ArRubricValue { get; set; }

    long? IsnRefDoc { get; set; }

    long? Ordernum { get; set; }

    IDocRc DocRc { get; set; }
}

internal class RefRubric : KeyedEntity, IRefRubric
{
    [Key]
    public long? IsnRefRubric { get; set; }

    public ArRubricValue ArRubricValue { get; set; }

    IArRubricValue IRefRubric.ArRubricValue { get => ArRubricValue; set => ArRubricValue = (ArRubricValue)value; }

    public long? IsnRefDoc { get; set; }

    public long? Ordernum { get; set; }

    [ForeignKey(nameof(IsnRefDoc))]
    public DocRc DocRc { get; set; }

    IDocRc IRefRubric.DocRc { get => DocRc; set => DocRc = (DocRc)value; }
}
