/*
 * Maps an entry keyed by IsnDosAcl that belongs to one dossier through IsnDossier and holds the
 * DueDep and Rights strings, an owner flag, a folder flag and insert and update audit values. It
 * also owns a list of DosFolderItem rows that point back to it. Callers use IDosAcl, whose
 * explicit members forward to the concrete navigation properties.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDosAcl : IKeyedEntity
{
    long? IsnDossier { get; set; }

    long? IsnDosAcl { get; set; }

    string DueDep { get; set; }

    string Rights { get; set; }

    long? OwnerFlag { get; set; }

    long? InsWho { get; set; }

    long? UpdWho { get; set; }

    DateTime? InsDate { get; set; }

    DateTime? UpdDate { get; set; }

    IDossier Dossier { get; set; }

    long? FolderFlag { get; set; }

    ICollection<IDosFolderItem> DosFolderItems { get; set; }
}

[Display(Name = "DosAcl_name", ResourceType = typeof(Resources))]
internal class DosAcl : KeyedEntity, IDosAcl
{
    [Display(Name = "DosAcl_IsnDossier_name", ResourceType = typeof(Resources))]
    public long? IsnDossier { get; set; }

    [Display(Name = "DosAcl_IsnDosAcl_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnDosAcl { get; set; }

    [Display(Name = "DosAcl_DueDep_name", ResourceType = typeof(Resources))]
    public string DueDep { get; set; }

    [Display(Name = "DosAcl_Rights_name", ResourceType = typeof(Resources))]
    public string Rights { get; set; }

    [Display(Name = "DosAcl_OwnerFlag_name", ResourceType = typeof(Resources))]
    public long? OwnerFlag { get; set; }

    [Display(Name = "DosAcl_InsWho_name", ResourceType = typeof(Resources))]
    public long? InsWho { get; set; }

    [Display(Name = "DosAcl_UpdWho_name", ResourceType = typeof(Resources))]
    public long? UpdWho { get; set; }

    [Display(Name = "DosAcl_InsDate_name", ResourceType = typeof(Resources))]
    public DateTime? InsDate { get; set; }

    [Display(Name = "DosAcl_UpdDate_name", ResourceType = typeof(Resources))]
    public DateTime? UpdDate { get; set; }

    /// <summary>
    /// ForeignKey makes IsnDossier the column behind this navigation, and Dossier.DosAcls uses the
    /// same pair through its InverseProperty.
    /// </summary>
    [ForeignKey(nameof(IsnDossier))]
    public Dossier Dossier { get; set; }

    /// <summary>
    /// The setter casts to the concrete Dossier, so any other IDossier implementation throws
    /// InvalidCastException, while null passes through unchanged.
    /// </summary>
    IDossier IDosAcl.Dossier { get => Dossier; set => Dossier = (Dossier)value; }

    [Display(Name = "DosAcl_FolderFlag_name", ResourceType = typeof(Resources))]
    public long? FolderFlag { get; set; }

    /// <summary>
    /// InverseProperty pairs this list with DosFolderItem.DosAcl. The list starts empty, so it is
    /// null only if a caller assigns null.
    /// </summary>
    [InverseProperty("DosAcl")]
    public List<DosFolderItem> DosFolderItems { get; set; } = new();

    /// <summary>
    /// Each read wraps the current list in a new CollectionAdapter. An assignment copies the items
    /// into a new list, throws InvalidCastException for any item that is not a DosFolderItem, and
    /// stores null when given null.
    /// </summary>
    ICollection<IDosFolderItem> IDosAcl.DosFolderItems { get => new CollectionAdapter<DosFolderItem, IDosFolderItem>(DosFolderItems); set => DosFolderItems = value?.Cast<DosFolderItem>().ToList(); }
}
