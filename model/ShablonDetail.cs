/*
 * Maps a ShablonDetail row keyed by IsnShablonDetail, with Element and ConstrType strings and an
 * IsnLclassif number.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IShablonDetail : IKeyedEntity
{
    long? IsnShablonDetail { get; set; }

    string Element { get; set; }

    string ConstrType { get; set; }

    long? IsnLclassif { get; set; }
}

[Display(Name = "ShablonDetail_name", ResourceType = typeof(Resources))]
internal class ShablonDetail : KeyedEntity, IShablonDetail
{
    [Display(Name = "ShablonDetail_IsnShablonDetail_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnShablonDetail { get; set; }

    [Display(Name = "ShablonDetail_Element_name", ResourceType = typeof(Resources))]
    public string Element { get; set; }

    [Display(Name = "ShablonDetail_ConstrType_name", ResourceType = typeof(Resources))]
    public string ConstrType { get; set; }

    /// <summary>
    /// This class declares no navigation or ForeignKey for this property, so EF Core maps it as an
    /// ordinary number column.
    /// </summary>
    [Display(Name = "ShablonDetail_IsnLclassif_name", ResourceType = typeof(Resources))]
    public long? IsnLclassif { get; set; }
}
