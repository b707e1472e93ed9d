/*
 * Defines the central document entity, which EF Core maps to table doc_rc_ and keys by IsnDoc, and
 * which most other entities here point back to. Related rows live in concrete List properties that
 * EF loads and tracks. The IDocRc interface reaches those same lists through a new
 * CollectionAdapter on each read and through casting setters, so callers handle only interface
 * types. Scalar members satisfy the interface implicitly; only navigations need explicit
 * implementations, because their concrete types differ from the interface types. A few members are
 * NotMapped and exist only in memory.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDocRc : IKeyedEntity
{
    long? IsnDoc { get; set; }

    IArRcValue ArRcValue { get; set; }

    long? KindDoc { get; set; }

    string DueDocgroup { get; set; }

    long? Securlevel { get; set; }

    ICollection<IRefFile> RefFiles { get; set; }

    ICollection<IDocWho> DocWho { get; set; }

    ICollection<IDocSign> DocSigns { get; set; }

    ICollection<IDocExe> DocExes { get; set; }

    ICollection<IDosDoc> DosDocs { get; set; }

    ICollection<IJournal> Journals { get; set; }

    ICollection<IForward> Forwards { get; set; }

    ICollection<IAcquaintance> Acquaintances { get; set; }

    ICollection<IRefAccessCard> RefAccessCards { get; set; }

    ICollection<IRefCorresp> RefCorresps { get; set; }

    ICollection<IRefSend> RefSends { get; set; }

    ICollection<IRefRubric> RefRubrics { get; set; }

    ICollection<IRefLetter> RefLetters { get; set; }

    ICollection<IRefSoisp> RefSoisps { get; set; }

    ICollection<IRefVisa> RefVisas { get; set; }

    ICollection<IDocFolderItem> DocFolderItems { get; set; }

    ICollection<IRefLink> RefLinks { get; set; }

    string FreeNum { get; set; }

    DateTime DocDate { get; set; }

    long? IsnCardReg { get; set; }

    long? IsnCabinetReg { get; set; }

    long? OrderNum { get; set; }

    string Specimen { get; set; }

    long? EDocument { get; set; }

    long? IsnNomenc { get; set; }

    INomenklCl NomenklCl { get; set; }

    long? IsnDocvid { get; set; }

    string Consists { get; set; }

    string Annotat { get; set; }

    string Note { get; set; }

    long? Anonim { get; set; }

    long? Iscollective { get; set; }

    long? IsnDelivery { get; set; }

    string SenderNum { get; set; }

    IDocgroupCl DocgroupCl { get; set; }

    ISecurityCl SecurityCl { get; set; }

    DateTime? PlanDate { get; set; }

    ISevAssociation SevAssociation { get; set; }

    long? Cito { get; set; }

    long? Nothardcopy { get; set; }

    ControlState? ControlState { get; set; }

    long? DocYear { get; set; }

    long? AccessMode { get; set; }

    string TelNum { get; set; }

    DateTime? FactDate { get; set; }

    DateTime? ReceiptDate { get; set; }

    string FreeNumSearch { get; set; }

    ICollection<IInventory> Inventories { get; set; }

    ICollection<ISevReport> SevReports { get; set; }

    ICollection<ISevSubscribe> SevSubscribes { get; set; }

    long? Deleted { get; set; }
}

[Display(Name = "DocRc_name", ResourceType = typeof(Resources))]
[Table("doc_rc_")]
internal class DocRc : KeyedEntity, IDocRc
{
    /// <summary>
    /// Primary key. DocExe, DocSign, DocWho and DocFolderItem each store this value in their own
    /// IsnDoc to point at the document.
    /// </summary>
    [Display(Name = "DocRc_IsnDoc_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnDoc { get; set; }

    /// <summary>
    /// No attribute here names the key column for this navigation. The explicit setter below casts
    /// to ArRcValue, as all navigation setters in this class do.
    /// </summary>
    public ArRcValue ArRcValue { get; set; }

    IArRcValue IDocRc.ArRcValue { get => ArRcValue; set => ArRcValue = (ArRcValue)value; }

    [Display(Name = "DocRc_KindDoc_name", ResourceType = typeof(Resources))]
    public long? KindDoc { get; set; }

    [Display(Name = "DocRc_DueDocgroup_name", ResourceType = typeof(Resources))]
    public string DueDocgroup { get; set; }

    [Display(Name = "DocRc_Securlevel_name", ResourceType = typeof(Resources))]
    public long? Securlevel { get; set; }

    /// <summary>
    /// On a collection navigation, this attribute names the foreign key property on the dependent
    /// type. Each RefFile's IsnRefDoc therefore holds this document's IsnDoc. RefLinks further down
    /// uses the same column name.
    /// </summary>
    [ForeignKey("IsnRefDoc")]
    public List<RefFile> RefFiles { get; set; } = new();

    /// <summary>
    /// The getter builds a new CollectionAdapter over RefFiles on every call. The setter copies the
    /// input through Cast and ToList into a fresh list: a null value sets RefFiles to null, and an
    /// element that is not a RefFile throws InvalidCastException during ToList. Every collection
    /// pair below follows this same pattern.
    /// </summary>
    ICollection<IRefFile> IDocRc.RefFiles { get => new CollectionAdapter<RefFile, IRefFile>(RefFiles); set => RefFiles = value?.Cast<RefFile>().ToList(); }

    /// <summary>
    /// This list, DocSigns and DocExes have no attribute. EF pairs each one with the DocRc
    /// navigation on the element type, whose foreign key is IsnDoc, so a DocWho with IsnDoc 12
    /// loads here on the DocRc keyed 12.
    /// </summary>
    public List<DocWho> DocWho { get; set; } = new();

    ICollection<IDocWho> IDocRc.DocWho { get => new CollectionAdapter<DocWho, IDocWho>(DocWho); set => DocWho = value?.Cast<DocWho>().ToList(); }

    public List<DocSign> DocSigns { get; set; } = new();

    ICollection<IDocSign> IDocRc.DocSigns { get => new CollectionAdapter<DocSign, IDocSign>(DocSigns); set => DocSigns = value?.Cast<DocSign>().ToList(); }

    public List<DocExe> DocExes { get; set; } = new();

    ICollection<IDocExe> IDocRc.DocExes { get => new CollectionAdapter<DocExe, IDocExe>(DocExes); set => DocExes = value?.Cast<DocExe>().ToList(); }

    /// <summary>
    /// All mapped collections start as empty lists, so a new DocRc can be filled without null
    /// checks, and EF adds loaded rows into the existing list.
    /// </summary>
    public List<DosDoc> DosDocs { get; set; } = new();

    ICollection<IDosDoc> IDocRc.DosDocs { get => new CollectionAdapter<DosDoc, IDosDoc>(DosDocs); set => DosDocs = value?.Cast<DosDoc>().ToList(); }

    /// <summary>
    /// Names the DocRc navigation on Journal as this list's other end, so EF builds a single
    /// relationship from both sides instead of two. Forwards and RefAccessCards use the same
    /// pairing.
    /// </summary>
    [InverseProperty("DocRc")]
    public List<Journal> Journals { get; set; } = new();

    ICollection<IJournal> IDocRc.Journals { get => new CollectionAdapter<Journal, IJournal>(Journals); set => Journals = value?.Cast<Journal>().ToList(); }

    [InverseProperty("DocRc")]
    public List<Forward> Forwards { get; set; } = new();

    ICollection<IForward> IDocRc.Forwards { get => new CollectionAdapter<Forward, IForward>(Forwards); set => Forwards = value?.Cast<Forward>().ToList(); }

    public List<Acquaintance> Acquaintances { get; set; } = new();

    ICollection<IAcquaintance> IDocRc.Acquaintances { get => new CollectionAdapter<Acquaintance, IAcquaintance>(Acquaintances); set => Acquaintances = value?.Cast<Acquaintance>().ToList(); }

    [InverseProperty("DocRc")]
    public List<RefAccessCard> RefAccessCards { get; set; } = new();

    ICollection<IRefAccessCard> IDocRc.RefAccessCards { get => new CollectionAdapter<RefAccessCard, IRefAccessCard>(RefAccessCards); set => RefAccessCards = value?.Cast<RefAccessCard>().ToList(); }

    public List<RefCorresp> RefCorresps { get; set; } = new();

    ICollection<IRefCorresp> IDocRc.RefCorresps { get => new CollectionAdapter<RefCorresp, IRefCorresp>(RefCorresps); set => RefCorresps = value?.Cast<RefCorresp>().ToList(); }

    public List<RefSend> RefSends { get; set; } = new();

    ICollection<IRefSend> IDocRc.RefSends { get => new CollectionAdapter<RefSend, IRefSend>(RefSends); set => RefSends = value?.Cast<RefSend>().ToList(); }

    public List<RefRubric> RefRubrics { get; set; } = new();

    ICollection<IRefRubric> IDocRc.RefRubrics { get => new CollectionAdapter<RefRubric, IRefRubric>(RefRubrics); set => RefRubrics = value?.Cast<RefRubric>().ToList(); }

    public List<RefLetter> RefLetters { get; set; } = new();

    ICollection<IRefLetter> IDocRc.RefLetters { get => new CollectionAdapter<RefLetter, IRefLetter>(RefLetters); set => RefLetters = value?.Cast<RefLetter>().ToList(); }

    public List<RefSoisp> RefSoisps { get; set; } = new();

    ICollection<IRefSoisp> IDocRc.RefSoisps { get => new CollectionAdapter<RefSoisp, IRefSoisp>(RefSoisps); set => RefSoisps = value?.Cast<RefSoisp>().ToList(); }

    public List<RefVisa> RefVisas { get; set; } = new();

    ICollection<IRefVisa> IDocRc.RefVisas { get => new CollectionAdapter<RefVisa, IRefVisa>(RefVisas); set => RefVisas = value?.Cast<RefVisa>().ToList(); }

    /// <summary>
    /// DocFolderItem has no navigation back to DocRc, so this attribute picks its IsnDoc as the
    /// foreign key. The relationship is declared only on this side.
    /// </summary>
    [ForeignKey("IsnDoc")]
    public List<DocFolderItem> DocFolderItems { get; set; } = new();

    ICollection<IDocFolderItem> IDocRc.DocFolderItems { get => new CollectionAdapter<DocFolderItem, IDocFolderItem>(DocFolderItems); set => DocFolderItems = value?.Cast<DocFolderItem>().ToList(); }

    [ForeignKey("IsnRefDoc")]
    public List<RefLink> RefLinks { get; set; } = new();

    ICollection<IRefLink> IDocRc.RefLinks { get => new CollectionAdapter<RefLink, IRefLink>(RefLinks); set => RefLinks = value?.Cast<RefLink>().ToList(); }

    [Display(Name = "DocRc_FreeNum_name", ResourceType = typeof(Resources))]
    public string FreeNum { get; set; }

    /// <summary>
    /// Unlike the other dates, DocDate is not nullable. An unset DocDate is DateTime.MinValue
    /// rather than null.
    /// </summary>
    [Display(Name = "DocRc_DocDate_name", ResourceType = typeof(Resources))]
    public DateTime DocDate { get; set; }

    [Display(Name = "DocRc_IsnCardReg_name", ResourceType = typeof(Resources))]
    public long? IsnCardReg { get; set; }

    [Display(Name = "DocRc_IsnCabinetReg_name", ResourceType = typeof(Resources))]
    public long? IsnCabinetReg { get; set; }

    [Display(Name = "DocRc_OrderNum_name", ResourceType = typeof(Resources))]
    public long? OrderNum { get; set; }

    [Display(Name = "DocRc_Specimen_name", ResourceType = typeof(Resources))]
    public string Specimen { get; set; }

    [Display(Name = "DocRc_EDocument_name", ResourceType = typeof(Resources))]
    public long? EDocument { get; set; }

    [Display(Name = "DocRc_IsnNomenc_name", ResourceType = typeof(Resources))]
    public long? IsnNomenc { get; set; }

    /// <summary>
    /// IsnNomenc is the foreign key, so a null IsnNomenc means there is no NomenklCl to load. The
    /// explicit setter below accepts only a NomenklCl or null.
    /// </summary>
    [ForeignKey(nameof(IsnNomenc))]
    public NomenklCl NomenklCl { get; set; }

    INomenklCl IDocRc.NomenklCl { get => NomenklCl; set => NomenklCl = (NomenklCl)value; }

    [Display(Name = "DocRc_IsnDocvid_name", ResourceType = typeof(Resources))]
    public long? IsnDocvid { get; set; }

    [Display(Name = "DocRc_Consists_name", ResourceType = typeof(Resources))]
    public string Consists { get; set; }

    [Display(Name = "DocRc_Annotat_name", ResourceType = typeof(Resources))]
    public string Annotat { get; set; }

    [Display(Name = "DocRc_Note_name", ResourceType = typeof(Resources))]
    public string Note { get; set; }

    [Display(Name = "DocRc_Anonim_name", ResourceType = typeof(Resources))]
    public long? Anonim { get; set; }

    [Display(Name = "DocRc_Iscollective_name", ResourceType = typeof(Resources))]
    public long? Iscollective { get; set; }

    [Display(Name = "DocRc_IsnDelivery_name", ResourceType = typeof(Resources))]
    public long? IsnDelivery { get; set; }

    [Display(Name = "DocRc_SenderNum_name", ResourceType = typeof(Resources))]
    public string SenderNum { get; set; }

    /// <summary>
    /// Carries no ForeignKey attribute. Unlike SecurityCl, the column this navigation joins on is
    /// not named in this class.
    /// </summary>
    public DocgroupCl DocgroupCl { get; set; }

    IDocgroupCl IDocRc.DocgroupCl { get => DocgroupCl; set => DocgroupCl = (DocgroupCl)value; }

    /// <summary>
    /// Joins through Securlevel, so changing Securlevel changes which SecurityCl belongs to the
    /// document.
    /// </summary>
    [ForeignKey(nameof(Securlevel))]
    public SecurityCl SecurityCl { get; set; }

    ISecurityCl IDocRc.SecurityCl { get => SecurityCl; set => SecurityCl = (SecurityCl)value; }

    [Display(Name = "DocRc_PlanDate_name", ResourceType = typeof(Resources))]
    public DateTime? PlanDate { get; set; }

    /// <summary>
    /// EF neither reads nor writes this property. It holds only what code assigns in memory and is
    /// null on a freshly loaded DocRc.
    /// </summary>
    [NotMapped]
    public ISevAssociation SevAssociation { get; set; }

    [Display(Name = "DocRc_Cito_name", ResourceType = typeof(Resources))]
    public long? Cito { get; set; }

    [Display(Name = "DocRc_Nothardcopy_name", ResourceType = typeof(Resources))]
    public long? Nothardcopy { get; set; }

    /// <summary>
    /// Nullable enum, so a document may have no ControlState value at all.
    /// </summary>
    [Display(Name = "DocRc_ControlState_name", ResourceType = typeof(Resources))]
    public ControlState? ControlState { get; set; }

    [Display(Name = "DocRc_DocYear_name", ResourceType = typeof(Resources))]
    public long? DocYear { get; set; }

    [Display(Name = "DocRc_AccessMode_name", ResourceType = typeof(Resources))]
    public long? AccessMode { get; set; }

    [Display(Name = "DocRc_TelNum_name", ResourceType = typeof(Resources))]
    public string TelNum { get; set; }

    [Display(Name = "DocRc_FactDate_name", ResourceType = typeof(Resources))]
    public DateTime? FactDate { get; set; }

    [Display(Name = "DocRc_ReceiptDate_name", ResourceType = typeof(Resources))]
    public DateTime? ReceiptDate { get; set; }

    [Display(Name = "DocRc_FreeNumSearch_name", ResourceType = typeof(Resources))]
    public string FreeNumSearch { get; set; }

    /// <summary>
    /// Inventories, SevReports and SevSubscribes are NotMapped, typed by interface, and start as
    /// plain empty lists. They need no adapter and accept any implementation, but EF never loads or
    /// saves their contents.
    /// </summary>
    [NotMapped]
    public ICollection<IInventory> Inventories { get; set; } = new List<IInventory>();

    [NotMapped]
    public ICollection<ISevReport> SevReports { get; set; } = new List<ISevReport>();

    [NotMapped]
    public ICollection<ISevSubscribe> SevSubscribes { get; set; } = new List<ISevSubscribe>();

    /// <summary>
    /// Nullable long. Nothing in this class filters rows on it.
    /// </summary>
    [Display(Name = "DocRc_Deleted_name", ResourceType = typeof(Resources))]
    public long? Deleted { get; set; }
}
