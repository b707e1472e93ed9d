/*
 * Describes a stored row linking a project record to a folder. Its key is IsnFolderItem, and
 * IsnPrj is the foreign key behind the PrjRc navigation. IsnPrjExec, IsnPrjVisaSign, IsnFolder and
 * IsnProcessTaskCompetitor are kept as plain numbers with no navigation. Callers work through the
 * public IPrjFolderItem interface while the concrete class stays internal to the storage assembly.
 * Display names for the type and every column come from keys in the Resources class.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjFolderItem : IKeyedEntity
{
    /// <summary>
    /// Foreign key to the owning project record. PrjRc on the entity is bound to this value.
    /// </summary>
    long? IsnPrj { get; set; }

    long? IsnPrjExec { get; set; }

    long? IsnPrjVisaSign { get; set; }

    long? IsnFolder { get; set; }

    long? GreenFlag { get; set; }

    long? IsnFolderItem { get; set; }

    /// <summary>
    /// Audit columns: who inserted or last updated the row, and when. This class only stores them
    /// and never fills them in.
    /// </summary>
    long? InsWho { get; set; }

    long? UpdWho { get; set; }

    DateTime? InsDate { get; set; }

    DateTime? UpdDate { get; set; }

    IPrjRc PrjRc { get; set; }

    long? IsnProcessTaskCompetitor { get; set; }
}

[Display(Name = "PrjFolderItem_name", ResourceType = typeof(Resources))]
internal class PrjFolderItem : KeyedEntity, IPrjFolderItem
{
    [Display(Name = "PrjFolderItem_IsnPrj_name", ResourceType = typeof(Resources))]
    public long? IsnPrj { get; set; }

    [Display(Name = "PrjFolderItem_IsnPrjExec_name", ResourceType = typeof(Resources))]
    public long? IsnPrjExec { get; set; }

    [Display(Name = "PrjFolderItem_IsnPrjVisaSign_name", ResourceType = typeof(Resources))]
    public long? IsnPrjVisaSign { get; set; }

    [Display(Name = "PrjFolderItem_IsnFolder_name", ResourceType = typeof(Resources))]
    public long? IsnFolder { get; set; }

    [Display(Name = "PrjFolderItem_GreenFlag_name", ResourceType = typeof(Resources))]
    public long? GreenFlag { get; set; }

    [Display(Name = "PrjFolderItem_IsnFolderItem_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnFolderItem { get; set; }

    [Display(Name = "PrjFolderItem_InsWho_name", ResourceType = typeof(Resources))]
    public long? InsWho { get; set; }

    [Display(Name = "PrjFolderItem_UpdWho_name", ResourceType = typeof(Resources))]
    public long? UpdWho { get; set; }

    [Display(Name = "PrjFolderItem_InsDate_name", ResourceType = typeof(Resources))]
    public DateTime? InsDate { get; set; }

    [Display(Name = "PrjFolderItem_UpdDate_name", ResourceType = typeof(Resources))]
    public DateTime? UpdDate { get; set; }

    /// <summary>
    /// Navigation loaded through IsnPrj. Setting one without the other can leave the two out of
    /// step until the context fixes up the relationship.
    /// </summary>
    [ForeignKey(nameof(IsnPrj))]
    public PrjRc PrjRc { get; set; }

    /// <summary>
    /// The interface setter casts to the concrete PrjRc. Any other IPrjRc implementation throws
    /// InvalidCastException, and null passes through unchanged.
    /// </summary>
    IPrjRc IPrjFolderItem.PrjRc { get => PrjRc; set => PrjRc = (PrjRc)value; }

    [Display(Name = "PrjFolderItem_IsnProcessTaskCompetitor_name", ResourceType = typeof(Resources))]
    public long? IsnProcessTaskCompetitor { get; set; }
}
