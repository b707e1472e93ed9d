using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IResolution : IKeyedEntity
{
    long IsnResolution { get; set; }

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
}

[Display(Name = "Resolution_name", ResourceType = typeof(Resources))]
internal class Resolution : KeyedEntity, IResolution
{
    [Display(Name = "Resolution_IsnResolution_name", ResourceType = typeof(Resources))]
    [Key]
    public long IsnResolution { get; set; }

    [Display(Name = "Resolution_KindResolution_name", ResourceType = typeof(Resources))]
    public ResolutionKind KindResolution { get; set; }

    [Display(Name = "Resolution_SendDate_name", ResourceType = typeof(Resources))]
    public DateTime? SendDate { get; set; }

    [Display(Name = "Resolution_IsnRefDoc_name", ResourceType = typeof(Resources))]
    public long? IsnRefDoc { get; set; }

    public List<Reply> Replies { get; set; } = new();

    ICollection<IReply> IResolution.Replies { get => new CollectionAdapter<Reply, IReply>(Replies); set => Replies = value?.Cast<Reply>().ToList(); }

    public List<ResolutionCard> ResolutionCards { get; set; } = new();

    ICollection<IResolutionCard> IResolution.ResolutionCards { get => new CollectionAdapter<ResolutionCard, IResolutionCard>(ResolutionCards); set => ResolutionCards = value?.Cast<ResolutionCard>().ToList(); }

    public List<ResolutionPrjCopy> ResolutionPrjCopies { get; set; } = new();

    ICollection<IResolutionPrjCopy> IResolution.ResolutionPrjCopies { get => new CollectionAdapter<ResolutionPrjCopy, IResolutionPrjCopy>(ResolutionPrjCopies); set => ResolutionPrjCopies = value?.Cast<ResolutionPrjCopy>().ToList(); }

    public List<Prolongation> Prolongations { get; set; } = new();

    ICollection<IProlongation> IResolution.Prolongations { get => new CollectionAdapter<Prolongation, IProlongation>(Prolongations); set => Prolongations = value?.Cast<Prolongation>().ToList(); }

    public List<DocFolderItem> DocFolderItems { get; set; } = new();

    ICollection<IDocFolderItem> IResolution.DocFolderItems { get => new CollectionAdapter<DocFolderItem, IDocFolderItem>(DocFolderItems); set => DocFolderItems = value?.Cast<DocFolderItem>().ToList(); }

    public List<RefFile> RefFiles { get; set; } = new();

    ICollection<IRefFile> IResolution.RefFiles { get => new CollectionAdapter<RefFile, IRefFile>(RefFiles); set => RefFiles = value?.Cast<RefFile>().ToList(); }

    [ForeignKey(nameof(IsnRepeatRes))]
    public RepeatRes RepeatRes { get; set; }

    IRepeatRes IResolution.RepeatRes { get => RepeatRes; set => RepeatRes = (RepeatRes)value; }

    [ForeignKey(nameof(IsnParentResolution))]
    public Resolution ParentResolution { get; set; }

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

    [NotMapped]
    public ISevAssociation SevAssociation { get; set; }
}
