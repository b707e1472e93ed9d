/*
 * Maps a classifier entry keyed by IsnLclassif that holds a name, a note, a weight, and
 * ClearCabinet, Protected and Deleted values. Dossier and DosJournal both point to it through
 * their own IsnDosStatus columns.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDosStatusCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? ClearCabinet { get; set; }

    long? Weight { get; set; }

    string ClassifName { get; set; }

    string Note { get; set; }

    long? Protected { get; set; }

    long? Deleted { get; set; }
}

[Display(Name = "DosStatusCl_name", ResourceType = typeof(Resources))]
internal class DosStatusCl : KeyedEntity, IDosStatusCl
{
    /// <summary>
    /// DocvidCl and EdsCategoryCl use the same key name, but each class maps its own entity. A
    /// value here is matched only against IsnDosStatus on Dossier and DosJournal.
    /// </summary>
    [Display(Name = "DosStatusCl_IsnLclassif_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnLclassif { get; set; }

    [Display(Name = "DosStatusCl_ClearCabinet_name", ResourceType = typeof(Resources))]
    public long? ClearCabinet { get; set; }

    [Display(Name = "DosStatusCl_Weight_name", ResourceType = typeof(Resources))]
    public long? Weight { get; set; }

    [Display(Name = "DosStatusCl_ClassifName_name", ResourceType = typeof(Resources))]
    public string ClassifName { get; set; }

    [Display(Name = "DosStatusCl_Note_name", ResourceType = typeof(Resources))]
    public string Note { get; set; }

    [Display(Name = "DosStatusCl_Protected_name", ResourceType = typeof(Resources))]
    public long? Protected { get; set; }

    [Display(Name = "DosStatusCl_Deleted_name", ResourceType = typeof(Resources))]
    public long? Deleted { get; set; }
}
