using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IArRubricValue : IKeyedEntity
{
    long? IsnRefRubric { get; set; }

    IRefRubric RefRubric { get; set; }
}

internal class ArRubricValue : KeyedEntity, IArRubricValue
{
    [Key]
    public long? IsnRefRubric { get; set; }

    [ForeignKey(nameof(IsnRefRubric))]
    public RefRubric RefRubric { get; set; }

    IRefRubric IArRubricValue.RefRubric { get => RefRubric; set => RefRubric = (RefRubric)value; }
}
