/*
 * Maps a FileCategoryCl row keyed by IsnLclassif, holding Name, Weight and nullable Deleted and
 * Protected values. Code outside the assembly reads and writes it through IFileCategoryCl, while
 * the internal class carries the EF Core mapping attributes and the resource keys that give each
 * property a localized display name.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IFileCategoryCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? Weight { get; set; }

    ISevAssociation SevAssociation { get; set; }

    string Name { get; set; }

    long? Deleted { get; set; }

    long? Protected { get; set; }
}

[Display(Name = "FileCategoryCl_name", ResourceType = typeof(Resources))]
internal class FileCategoryCl : KeyedEntity, IFileCategoryCl
{
    [Display(Name = "FileCategoryCl_IsnLclassif_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnLclassif { get; set; }

    [Display(Name = "FileCategoryCl_Weight_name", ResourceType = typeof(Resources))]
    public long? Weight { get; set; }

    /// <summary>
    /// NotMapped keeps SevAssociation out of the table, so EF Core never loads or saves it; a value
    /// set here lives only on this instance and is gone after a fresh query.
    /// </summary>
    [NotMapped]
    public ISevAssociation SevAssociation { get; set; }

    [Display(Name = "FileCategoryCl_Name_name", ResourceType = typeof(Resources))]
    public string Name { get; set; }

    [Display(Name = "FileCategoryCl_Deleted_name", ResourceType = typeof(Resources))]
    public long? Deleted { get; set; }

    [Display(Name = "FileCategoryCl_Protected_name", ResourceType = typeof(Resources))]
    public long? Protected { get; set; }
}
