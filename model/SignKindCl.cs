/*
 * Maps a SignKindCl row keyed by IsnLclassif, with Weight, ClassifName, Deleted and Protected
 * columns plus an unmapped SevAssociation. StatusExecCl and StatusReplyCl in this model have the
 * same members and attributes under their own Display keys.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISignKindCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? Weight { get; set; }

    ISevAssociation SevAssociation { get; set; }

    string ClassifName { get; set; }

    long? Deleted { get; set; }

    long? Protected { get; set; }
}

[Display(Name = "SignKindCl_name", ResourceType = typeof(Resources))]
internal class SignKindCl : KeyedEntity, ISignKindCl
{
    [Display(Name = "SignKindCl_IsnLclassif_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnLclassif { get; set; }

    [Display(Name = "SignKindCl_Weight_name", ResourceType = typeof(Resources))]
    public long? Weight { get; set; }

    /// <summary>
    /// EF Core neither stores nor loads this property; it holds only what code assigns.
    /// </summary>
    [NotMapped]
    public ISevAssociation SevAssociation { get; set; }

    [Display(Name = "SignKindCl_ClassifName_name", ResourceType = typeof(Resources))]
    public string ClassifName { get; set; }

    /// <summary>
    /// This is stored as a nullable number, so code reading it must handle null as well as the
    /// stored values.
    /// </summary>
    [Display(Name = "SignKindCl_Deleted_name", ResourceType = typeof(Resources))]
    public long? Deleted { get; set; }

    [Display(Name = "SignKindCl_Protected_name", ResourceType = typeof(Resources))]
    public long? Protected { get; set; }
}
