using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IArRubricValue : IKeyedEntity
{
    long? IsnRefRubric { get; set; }

    IRefRubric RefRubric { get; set; }
}

[Display(Name = "ArRubricValue_name", ResourceType = typeof(Resources))]
internal class ArRubricValue : KeyedEntity, IArRubricValue
{
    [Display(Name = "ArRubricValue_IsnRefRubric_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnRefRubric { get; set; }

    [ForeignKey(nameof(IsnRefRubric))]
    public RefRubric RefRubric { get; set; }

    IRefRubric IArRubricValue.RefRubric { get => RefRubric; set => RefRubric = (RefRubric)value; }
}
