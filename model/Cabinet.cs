/*
 * Defines a cabinet entity with IsnCabinet as its key, Due and CabinetName columns, and a
 * one-to-many list of Folder rows that callers see as ICollection<IFolder>.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ICabinet : IKeyedEntity
{
    long? IsnCabinet { get; set; }

    string Due { get; set; }

    string CabinetName { get; set; }

    ICollection<IFolder> Folders { get; set; }
}

[Display(Name = "Cabinet_name", ResourceType = typeof(Resources))]
internal class Cabinet : KeyedEntity, ICabinet
{
    [Display(Name = "Cabinet_IsnCabinet_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnCabinet { get; set; }

    [Display(Name = "Cabinet_Due_name", ResourceType = typeof(Resources))]
    public string Due { get; set; }

    [Display(Name = "Cabinet_CabinetName_name", ResourceType = typeof(Resources))]
    public string CabinetName { get; set; }

    [InverseProperty("Cabinet")]
    public List<Folder> Folders { get; set; } = new();

    /// <summary>
    /// Each get wraps the same Folders list in a new CollectionAdapter, so edits through it change
    /// Folders. Set copies the incoming items into a new list, casting each one to Folder, and null
    /// makes Folders null.
    /// </summary>
    ICollection<IFolder> ICabinet.Folders { get => new CollectionAdapter<Folder, IFolder>(Folders); set => Folders = value?.Cast<Folder>().ToList(); }
}
