/*
 * Maps a flat classifier row keyed by IsnLclassif, with a name, a Weight, deleted and protected
 * flags, and an association that is held only in memory.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IVisaTypeCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? Weight { get; set; }

    string ClassifName { get; set; }

    ISevAssociation SevAssociation { get; set; }

    long? Deleted { get; set; }

    long? Protected { get; set; }
}

[Display(Name = "VisaTypeCl_name", ResourceType = typeof(Resources))]
internal class VisaTypeCl : KeyedEntity, IVisaTypeCl
{
    [Display(Name = "VisaTypeCl_IsnLclassif_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnLclassif { get; set; }

    /// <summary>
    /// The weight registration orders Weight across the whole VisaTypeCl table, with no owner to
    /// group by.
    /// </summary>
    [Display(Name = "VisaTypeCl_Weight_name", ResourceType = typeof(Resources))]
    public long? Weight { get; set; }

    [Display(Name = "VisaTypeCl_ClassifName_name", ResourceType = typeof(Resources))]
    public string ClassifName { get; set; }

    /// <summary>
    /// NotMapped keeps SevAssociation out of the table, so it is never read back from the database
    /// and holds only what was set on this object.
    /// </summary>
    [NotMapped]
    public ISevAssociation SevAssociation { get; set; }

    [Display(Name = "VisaTypeCl_Deleted_name", ResourceType = typeof(Resources))]
    public long? Deleted { get; set; }

    [Display(Name = "VisaTypeCl_Protected_name", ResourceType = typeof(Resources))]
    public long? Protected { get; set; }
}
