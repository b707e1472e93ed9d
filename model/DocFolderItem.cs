/*
 * Defines the entity that places one document in one folder, along with acceptance fields.
 * IsnFolder links it to a Folder. IsnDoc is the column that DocRc.DocFolderItems joins on, but
 * this class has no navigation back to DocRc, so that link can only be followed from the document
 * side.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDocFolderItem : IKeyedEntity
{
    long? AcceptForExec { get; set; }

    long? IsnFolderItem { get; set; }

    long? GreenFlag { get; set; }

    long? IsnDoc { get; set; }

    long? IsnFolder { get; set; }

    IFolder Folder { get; set; }

    long? IsnResolution { get; set; }

    long? Hold { get; set; }

    long? AcceptForExecWho { get; set; }

    DateTime? AcceptForExecDate { get; set; }
}

[Display(Name = "DocFolderItem_name", ResourceType = typeof(Resources))]
internal class DocFolderItem : KeyedEntity, IDocFolderItem
{
    [Display(Name = "DocFolderItem_AcceptForExec_name", ResourceType = typeof(Resources))]
    public long? AcceptForExec { get; set; }

    /// <summary>
    /// Primary key of the row, declared nullable like the other keys in this model.
    /// </summary>
    [Display(Name = "DocFolderItem_IsnFolderItem_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnFolderItem { get; set; }

    [Display(Name = "DocFolderItem_GreenFlag_name", ResourceType = typeof(Resources))]
    public long? GreenFlag { get; set; }

    /// <summary>
    /// DocRc.DocFolderItems names this property as its foreign key. An item with IsnDoc 7 therefore
    /// appears in the DocFolderItems of the DocRc whose IsnDoc is 7.
    /// </summary>
    [Display(Name = "DocFolderItem_IsnDoc_name", ResourceType = typeof(Resources))]
    public long? IsnDoc { get; set; }

    [Display(Name = "DocFolderItem_IsnFolder_name", ResourceType = typeof(Resources))]
    public long? IsnFolder { get; set; }

    /// <summary>
    /// IsnFolder is the foreign key for this navigation. The explicit interface property below
    /// casts, so assigning an IFolder that is not a Folder through IDocFolderItem throws
    /// InvalidCastException.
    /// </summary>
    [ForeignKey(nameof(IsnFolder))]
    public Folder Folder { get; set; }

    IFolder IDocFolderItem.Folder { get => Folder; set => Folder = (Folder)value; }

    [Display(Name = "DocFolderItem_IsnResolution_name", ResourceType = typeof(Resources))]
    public long? IsnResolution { get; set; }

    [Display(Name = "DocFolderItem_Hold_name", ResourceType = typeof(Resources))]
    public long? Hold { get; set; }

    /// <summary>
    /// AcceptForExec, AcceptForExecWho and AcceptForExecDate are each nullable and set
    /// independently. No code in this class keeps the three in step.
    /// </summary>
    [Display(Name = "DocFolderItem_AcceptForExecWho_name", ResourceType = typeof(Resources))]
    public long? AcceptForExecWho { get; set; }

    [Display(Name = "DocFolderItem_AcceptForExecDate_name", ResourceType = typeof(Resources))]
    public DateTime? AcceptForExecDate { get; set; }
}
