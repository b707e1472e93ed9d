/*
 * Defines a storage entity, exposed through the public IDeliveryCl interface while the internal
 * DeliveryCl class carries the mapping attributes. IsnLclassif is its key, each display name is
 * looked up by key in the Resources class, and SevAssociation is held in memory only.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDeliveryCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? Weight { get; set; }

    long? Deleted { get; set; }

    string ClassifName { get; set; }

    long? Protected { get; set; }

    ISevAssociation SevAssociation { get; set; }
}

[Display(Name = "DeliveryCl_name", ResourceType = typeof(Resources))]
internal class DeliveryCl : KeyedEntity, IDeliveryCl
{
    [Display(Name = "DeliveryCl_IsnLclassif_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnLclassif { get; set; }

    [Display(Name = "DeliveryCl_Weight_name", ResourceType = typeof(Resources))]
    public long? Weight { get; set; }

    [Display(Name = "DeliveryCl_Deleted_name", ResourceType = typeof(Resources))]
    public long? Deleted { get; set; }

    [Display(Name = "DeliveryCl_ClassifName_name", ResourceType = typeof(Resources))]
    public string ClassifName { get; set; }

    [Display(Name = "DeliveryCl_Protected_name", ResourceType = typeof(Resources))]
    public long? Protected { get; set; }

    /// <summary>
    /// NotMapped keeps SevAssociation out of the stored columns, so loading a record never sets it
    /// and it stays null until code assigns it.
    /// </summary>
    [NotMapped]
    public ISevAssociation SevAssociation { get; set; }
}
