/*
 * Entity model for one table row keyed by IsnLclassif. Other code sees the public interface, while
 * the internal class carries the EF Core mapping attributes and the display names drawn from
 * Resources.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IMedoNodeCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? Weight { get; set; }

    string Directory { get; set; }

    long? Deleted { get; set; }

    long? Protected { get; set; }
}

[Display(Name = "MedoNodeCl_name", ResourceType = typeof(Resources))]
internal class MedoNodeCl : KeyedEntity, IMedoNodeCl
{
    /// <summary>
    /// This is the only key column. Each Display attribute names a key string that must exist in
    /// the Resources class for its label to resolve.
    /// </summary>
    [Display(Name = "MedoNodeCl_IsnLclassif_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnLclassif { get; set; }

    [Display(Name = "MedoNodeCl_Weight_name", ResourceType = typeof(Resources))]
    public long? Weight { get; set; }

    [Display(Name = "MedoNodeCl_Directory_name", ResourceType = typeof(Resources))]
    public string Directory { get; set; }

    [Display(Name = "MedoNodeCl_Deleted_name", ResourceType = typeof(Resources))]
    public long? Deleted { get; set; }

    [Display(Name = "MedoNodeCl_Protected_name", ResourceType = typeof(Resources))]
    public long? Protected { get; set; }
}
