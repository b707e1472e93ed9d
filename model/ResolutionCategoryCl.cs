/*
 * Maps one entry of the ResolutionCategoryCl classifier, keyed by IsnLclassif, with its name, its
 * weight and numeric Deleted, Protected and PlanProtected columns. Unlike RegionCl and RubricCl,
 * the entry declares no parent or child links. SevAssociation is held only in memory.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IResolutionCategoryCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? Weight { get; set; }

    ISevAssociation SevAssociation { get; set; }

    long? PlanProtected { get; set; }

    string ClassifName { get; set; }

    long? Deleted { get; set; }

    long? Protected { get; set; }
}

[Display(Name = "ResolutionCategoryCl_name", ResourceType = typeof(Resources))]
internal class ResolutionCategoryCl : KeyedEntity, IResolutionCategoryCl
{
    [Display(Name = "ResolutionCategoryCl_IsnLclassif_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnLclassif { get; set; }

    [Display(Name = "ResolutionCategoryCl_Weight_name", ResourceType = typeof(Resources))]
    public long? Weight { get; set; }

    /// <summary>
    /// This member is not mapped to a column, so it is null after loading until code assigns it.
    /// </summary>
    [NotMapped]
    public ISevAssociation SevAssociation { get; set; }

    /// <summary>
    /// PlanProtected is a nullable long like Deleted and Protected, and the code sets no allowed
    /// values for any of them.
    /// </summary>
    [Display(Name = "ResolutionCategoryCl_PlanProtected_name", ResourceType = typeof(Resources))]
    public long? PlanProtected { get; set; }

    [Display(Name = "ResolutionCategoryCl_ClassifName_name", ResourceType = typeof(Resources))]
    public string ClassifName { get; set; }

    [Display(Name = "ResolutionCategoryCl_Deleted_name", ResourceType = typeof(Resources))]
    public long? Deleted { get; set; }

    [Display(Name = "ResolutionCategoryCl_Protected_name", ResourceType = typeof(Resources))]
    public long? Protected { get; set; }
}
