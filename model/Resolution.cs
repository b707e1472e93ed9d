/*
 * Maps a Resolution and its links to neighbouring records. A resolution hangs off a DocRc through
 * IsnRefDoc, may sit under a parent resolution through IsnParentResolution and collect its own
 * children in ChildResolutions, and may belong to a RepeatRes through IsnRepeatRes. It owns lists
 * of Reply, ResolutionCard, ResolutionPrjCopy, Prolongation, DocFolderItem and RefFile rows. Each
 * list reaches interface callers through a fresh adapter over the concrete list. SevAssociation
 * and AuthorDepartment live only in memory.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IResolution : IKeyedEntity
{
    long? IsnResolution { get; set; }

    ResolutionKind KindResolution { get; set; }

    DateTime? SendDate { get; set; }

    long? IsnRefDoc { get; set; }

    ICollection<IReply> Replies { get; set; }

    ICollection<IResolutionCard> ResolutionCards { get; set; }

    ICollection<IResolutionPrjCopy> ResolutionPrjCopies { get; set; }

    ICollection<IProlongation> Prolongations { get; set; }

    ICollection<IDocFolderItem> DocFolderItems { get; set; }

    ICollection<IRefFile> RefFiles { get; set; }

    IRepeatRes RepeatRes { get; set; }

    IResolution ParentResolution { get; set; }

    long? Weight { get; set; }

    string Due { get; set; }

    DateTime? ResolutionDate { get; set; }

    string ItemNumber { get; set; }

    string DueController { get; set; }

    long? IsnParentResolution { get; set; }

    long? IsnRepeatRes { get; set; }

    IDocRc DocRc { get; set; }

    long? AcceptControl { get; set; }

    long? Approved { get; set; }

    ISevAssociation SevAssociation { get; set; }

    long? Layer { get; set; }

    long? KindDoc { get; set; }

    long? Confidentional { get; set; }

    long? NotifyAuthor { get; set; }

    string Cycle { get; set; }

    long? LeftRezolution { get; set; }

    ControlState? ControlState { get; set; }

    string ResolutionText { get; set; }

    DateTime? PlanDate { get; set; }

    DateTime? InterimDate { get; set; }

    DateTime? FactDate { get; set; }

    long? IsnCategory { get; set; }

    long? CascadeExtension { get; set; }

    long? CascadeControl { get; set; }

    long? ControlDutyFlag { get; set; }

    string Resume { get; set; }

    string Summary { get; set; }

    string Note { get; set; }

    long? IsnStatusExec { get; set; }

    ICollection<IResolution> ChildResolutions { get; set; }

    IDepartment AuthorDepartment { get; set; }
}

[Display(Name = "Resolution_name", ResourceType = typeof(Resources))]
internal class Resolution : KeyedEntity, IResolution
{
    [Display(Name = "Resolution_IsnResolution_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnResolution { get; set; }

    /// <summary>
    /// This enum is non-nullable, so a new resolution takes the zero member of ResolutionKind until
    /// set. ControlState below is nullable and starts null.
    /// </summary>
    [Display(Name = "Resolution_KindResolution_name", ResourceType = typeof(Resources))]
    public ResolutionKind KindResolution { get; set; }

    [Display(Name = "Resolution_SendDate_name", ResourceType = typeof(Resources))]
    public DateTime? SendDate { get; set; }

    /// <summary>
    /// IsnRefDoc is the key that the DocRc navigation below is loaded by.
    /// </summary>
    [Display(Name = "Resolution_IsnRefDoc_name", ResourceType = typeof(Resources))]
    public long? IsnRefDoc { get; set; }

    /// <summary>
    /// Replies, ResolutionCards, ResolutionPrjCopies and DocFolderItems carry no mapping attribute.
    /// All the collections start as empty lists, so a new Resolution exposes none of them as null
    /// until a null write.
    /// </summary>
    public List<Reply> Replies { get; set; } = new();

    /// <summary>
    /// Each read returns a new CollectionAdapter over the same list. A write copies the items into
    /// a new list and throws InvalidCastException during the copy if any item is not a Reply. A
    /// null write sets the list to null.
    /// </summary>
    ICollection<IReply> IResolution.Replies { get => new CollectionAdapter<Reply, IReply>(Replies); set => Replies = value?.Cast<Reply>().ToList(); }

    public List<ResolutionCard> ResolutionCards { get; set; } = new();

    ICollection<IResolutionCard> IResolution.ResolutionCards { get => new CollectionAdapter<ResolutionCard, IResolutionCard>(ResolutionCards); set => ResolutionCards = value?.Cast<ResolutionCard>().ToList(); }

    public List<ResolutionPrjCopy> ResolutionPrjCopies { get; set; } = new();

    /// <summary>
    /// The same adapter and copy rules as Replies apply here, and every written item must be a
    /// ResolutionPrjCopy.
    /// </summary>
    ICollection<IResolutionPrjCopy> IResolution.ResolutionPrjCopies { get => new CollectionAdapter<ResolutionPrjCopy, IResolutionPrjCopy>(ResolutionPrjCopies); set => ResolutionPrjCopies = value?.Cast<ResolutionPrjCopy>().ToList(); }

    /// <summary>
    /// Pairs with a navigation named Resolution on Prolongation, so this string must match that
    /// property's name.
    /// </summary>
    [InverseProperty("Resolution")]
    public List<Prolongation> Prolongations { get; set; } = new();

    /// <summary>
    /// Written items must be Prolongation instances, or the copy throws InvalidCastException.
    /// </summary>
    ICollection<IProlongation> IResolution.Prolongations { get => new CollectionAdapter<Prolongation, IProlongation>(Prolongations); set => Prolongations = value?.Cast<Prolongation>().ToList(); }

    public List<DocFolderItem> DocFolderItems { get; set; } = new();

    ICollection<IDocFolderItem> IResolution.DocFolderItems { get => new CollectionAdapter<DocFolderItem, IDocFolderItem>(DocFolderItems); set => DocFolderItems = value?.Cast<DocFolderItem>().ToList(); }

    /// <summary>
    /// The key is named by a string, so a rename of it is not checked at compile time.
    /// </summary>
    [ForeignKey("IsnRefDoc")]
    public List<RefFile> RefFiles { get; set; } = new();

    /// <summary>
    /// Written items must be RefFile instances; a null write sets RefFiles to null.
    /// </summary>
    ICollection<IRefFile> IResolution.RefFiles { get => new CollectionAdapter<RefFile, IRefFile>(RefFiles); set => RefFiles = value?.Cast<RefFile>().ToList(); }

    /// <summary>
    /// RepeatRes is loaded through IsnRepeatRes. The same link places this resolution in
    /// RepeatRes.Resolutions, which declares this navigation as its inverse.
    /// </summary>
    [ForeignKey(nameof(IsnRepeatRes))]
    public RepeatRes RepeatRes { get; set; }

    /// <summary>
    /// Setting an IRepeatRes that is not a RepeatRes throws InvalidCastException, and null clears
    /// the link.
    /// </summary>
    IRepeatRes IResolution.RepeatRes { get => RepeatRes; set => RepeatRes = (RepeatRes)value; }

    /// <summary>
    /// This is a self-reference: ParentResolution is found by IsnParentResolution, and
    /// ChildResolutions below is its inverse. For example, a resolution with IsnParentResolution 10
    /// is listed among resolution 10's children.
    /// </summary>
    [ForeignKey(nameof(IsnParentResolution))]
    public Resolution ParentResolution { get; set; }

    /// <summary>
    /// The assigned value must be a Resolution or null, or the cast throws.
    /// </summary>
    IResolution IResolution.ParentResolution { get => ParentResolution; set => ParentResolution = (Resolution)value; }

    [Display(Name = "Resolution_Weight_name", ResourceType = typeof(Resources))]
    public long? Weight { get; set; }

    [Display(Name = "Resolution_Due_name", ResourceType = typeof(Resources))]
    public string Due { get; set; }

    [Display(Name = "Resolution_ResolutionDate_name", ResourceType = typeof(Resources))]
    public DateTime? ResolutionDate { get; set; }

    [Display(Name = "Resolution_ItemNumber_name", ResourceType = typeof(Resources))]
    public string ItemNumber { get; set; }

    [Display(Name = "Resolution_DueController_name", ResourceType = typeof(Resources))]
    public string DueController { get; set; }

    [Display(Name = "Resolution_IsnParentResolution_name", ResourceType = typeof(Resources))]
    public long? IsnParentResolution { get; set; }

    [Display(Name = "Resolution_IsnRepeatRes_name", ResourceType = typeof(Resources))]
    public long? IsnRepeatRes { get; set; }

    [ForeignKey(nameof(IsnRefDoc))]
    public DocRc DocRc { get; set; }

    IDocRc IResolution.DocRc { get => DocRc; set => DocRc = (DocRc)value; }

    [Display(Name = "Resolution_AcceptControl_name", ResourceType = typeof(Resources))]
    public long? AcceptControl { get; set; }

    [Display(Name = "Resolution_Approved_name", ResourceType = typeof(Resources))]
    public long? Approved { get; set; }

    /// <summary>
    /// This member is not stored, so it is null after loading until it is assigned.
    /// </summary>
    [NotMapped]
    public ISevAssociation SevAssociation { get; set; }

    [Display(Name = "Resolution_Layer_name", ResourceType = typeof(Resources))]
    public long? Layer { get; set; }

    [Display(Name = "Resolution_KindDoc_name", ResourceType = typeof(Resources))]
    public long? KindDoc { get; set; }

    [Display(Name = "Resolution_Confidentional_name", ResourceType = typeof(Resources))]
    public long? Confidentional { get; set; }

    [Display(Name = "Resolution_NotifyAuthor_name", ResourceType = typeof(Resources))]
    public long? NotifyAuthor { get; set; }

    [Display(Name = "Resolution_Cycle_name", ResourceType = typeof(Resources))]
    public string Cycle { get; set; }

    [Display(Name = "Resolution_LeftRezolution_name", ResourceType = typeof(Resources))]
    public long? LeftRezolution { get; set; }

    /// <summary>
    /// This enum is nullable, so null means no state was set, which is distinct from the enum's
    /// zero member.
    /// </summary>
    [Display(Name = "Resolution_ControlState_name", ResourceType = typeof(Resources))]
    public ControlState? ControlState { get; set; }

    [Display(Name = "Resolution_ResolutionText_name", ResourceType = typeof(Resources))]
    public string ResolutionText { get; set; }

    [Display(Name = "Resolution_PlanDate_name", ResourceType = typeof(Resources))]
    public DateTime? PlanDate { get; set; }

    [Display(Name = "Resolution_InterimDate_name", ResourceType = typeof(Resources))]
    public DateTime? InterimDate { get; set; }

    [Display(Name = "Resolution_FactDate_name", ResourceType = typeof(Resources))]
    public DateTime? FactDate { get; set; }

    [Display(Name = "Resolution_IsnCategory_name", ResourceType = typeof(Resources))]
    public long? IsnCategory { get; set; }

    [Display(Name = "Resolution_CascadeExtension_name", ResourceType = typeof(Resources))]
    public long? CascadeExtension { get; set; }

    [Display(Name = "Resolution_CascadeControl_name", ResourceType = typeof(Resources))]
    public long? CascadeControl { get; set; }

    [Display(Name = "Resolution_ControlDutyFlag_name", ResourceType = typeof(Resources))]
    public long? ControlDutyFlag { get; set; }

    [Display(Name = "Resolution_Resume_name", ResourceType = typeof(Resources))]
    public string Resume { get; set; }

    [Display(Name = "Resolution_Summary_name", ResourceType = typeof(Resources))]
    public string Summary { get; set; }

    [Display(Name = "Resolution_Note_name", ResourceType = typeof(Resources))]
    public string Note { get; set; }

    [Display(Name = "Resolution_IsnStatusExec_name", ResourceType = typeof(Resources))]
    public long? IsnStatusExec { get; set; }

    /// <summary>
    /// This list is filled from rows whose ParentResolution points here. A null write through the
    /// interface leaves it null instead of empty.
    /// </summary>
    [InverseProperty("ParentResolution")]
    public List<Resolution> ChildResolutions { get; set; } = new();

    /// <summary>
    /// Written items must be Resolution instances. Because the items are copied with ToList, later
    /// changes to the caller's collection do not show in ChildResolutions.
    /// </summary>
    ICollection<IResolution> IResolution.ChildResolutions { get => new CollectionAdapter<Resolution, IResolution>(ChildResolutions); set => ChildResolutions = value?.Cast<Resolution>().ToList(); }

    /// <summary>
    /// This member is held only in memory, like SevAssociation, so loading leaves it null.
    /// </summary>
    [NotMapped]
    public IDepartment AuthorDepartment { get; set; }
}
