/*
 * Maps a classifier entry keyed by IsnLclassif that holds a name and Deleted and Protected values.
 * It has the same shape as DocvidCl but without a Weight.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IEdsCategoryCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    ISevAssociation SevAssociation { get; set; }

    string ClassifName { get; set; }

    long? Deleted { get; set; }

    long? Protected { get; set; }
}

[Display(Name = "EdsCategoryCl_name", ResourceType = typeof(Resources))]
internal class EdsCategoryCl : KeyedEntity, IEdsCategoryCl
{
    [Display(Name = "EdsCategoryCl_IsnLclassif_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnLclassif { get; set; }

    /// <summary>
    /// NotMapped means SevAssociation is never read from or written to storage, so after loading it
    /// stays null until code assigns it.
    /// </summary>
    [NotMapped]
    public ISevAssociation SevAssociation { get; set; }

    [Display(Name = "EdsCategoryCl_ClassifName_name", ResourceType = typeof(Resources))]
    public string ClassifName { get; set; }

    [Display(Name = "EdsCategoryCl_Deleted_name", ResourceType = typeof(Resources))]
    public long? Deleted { get; set; }

    [Display(Name = "EdsCategoryCl_Protected_name", ResourceType = typeof(Resources))]
    public long? Protected { get; set; }
}
