/*
 * Maps an item keyed by IsnFolderItem that ties one DosAcl entry, through IsnDosAcl, to one
 * Folder, through IsnFolder. It also holds a GreenFlag and an insertion date.
 * DosAcl.DosFolderItems lists these items by pairing with the DosAcl navigation here.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDosFolderItem : IKeyedEntity
{
    long? IsnDosAcl { get; set; }

    IDosAcl DosAcl { get; set; }

    long? IsnFolder { get; set; }

    long? GreenFlag { get; set; }

    long? IsnFolderItem { get; set; }

    IFolder Folder { get; set; }

    DateTime? InsDate { get; set; }
}

[Display(Name = "DosFolderItem_name", ResourceType = typeof(Resources))]
internal class DosFolderItem : KeyedEntity, IDosFolderItem
{
    [Display(Name = "DosFolderItem_IsnDosAcl_name", ResourceType = typeof(Resources))]
    public long? IsnDosAcl { get; set; }

    /// <summary>
    /// This navigation is the one named by InverseProperty("DosAcl") on DosAcl.DosFolderItems, so
    /// renaming it breaks that pairing.
    /// </summary>
    [ForeignKey(nameof(IsnDosAcl))]
    public DosAcl DosAcl { get; set; }

    /// <summary>
    /// The setter casts, so an IDosAcl that is not a concrete DosAcl throws InvalidCastException.
    /// </summary>
    IDosAcl IDosFolderItem.DosAcl { get => DosAcl; set => DosAcl = (DosAcl)value; }

    [Display(Name = "DosFolderItem_IsnFolder_name", ResourceType = typeof(Resources))]
    public long? IsnFolder { get; set; }

    [Display(Name = "DosFolderItem_GreenFlag_name", ResourceType = typeof(Resources))]
    public long? GreenFlag { get; set; }

    [Display(Name = "DosFolderItem_IsnFolderItem_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnFolderItem { get; set; }

    [ForeignKey(nameof(IsnFolder))]
    public Folder Folder { get; set; }

    /// <summary>
    /// Same cast rule: only a concrete Folder or null can be assigned.
    /// </summary>
    IFolder IDosFolderItem.Folder { get => Folder; set => Folder = (Folder)value; }

    [Display(Name = "DosFolderItem_InsDate_name", ResourceType = typeof(Resources))]
    public DateTime? InsDate { get; set; }
}
