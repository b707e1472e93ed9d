/*
 * Maps the central project record, keyed by IsnPrj, and connects it to nearly every other project
 * table. The navigations fall into three groups. One-to-many lists are paired with a PrjRc
 * navigation on the child through InverseProperty, or keyed by a named column on the child through
 * ForeignKey. Single references are bound to a local key column. NotMapped collections and
 * associations are held in memory only and start out empty. Each EF-facing List<T> is shown to
 * interface callers as ICollection<IT> through a CollectionAdapter built on every read, and writes
 * are copied back into a new concrete list.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjRc : IKeyedEntity
{
    long? IsnPrj { get; set; }

    IArPrjValue ArPrjValue { get; set; }

    long? IsnPrjBatch { get; set; }

    long? PrjStage { get; set; }

    long? CurrentFlag { get; set; }

    long? Securlevel { get; set; }

    string DueDocgroup { get; set; }

    long? IsnPrjStage { get; set; }

    ICollection<IPrjVisaSign> PrjVisaSigns { get; set; }

    string FreeNum { get; set; }

    /// <summary>
    /// Non-nullable, so an entity that never sets it holds DateTime.MinValue.
    /// </summary>
    DateTime PrjDate { get; set; }

    long? PrjVersion { get; set; }

    ICollection<IPrjExec> PrjExecs { get; set; }

    ICollection<IPrjRefRubric> PrjRefRubrics { get; set; }

    ICollection<IPrjRefSend> PrjRefSends { get; set; }

    ISecurityCl SecurityCl { get; set; }

    IDosPrj DosPrj { get; set; }

    long? EDocument { get; set; }

    long? IsnNomenkl { get; set; }

    long? IsnDocvid { get; set; }

    string Consists { get; set; }

    string Annotat { get; set; }

    string Note { get; set; }

    ICollection<IRefLink> RefLinks { get; set; }

    DateTime? PlanDate { get; set; }

    string RegNumber { get; set; }

    long? IsnPrjDoc { get; set; }

    ISevAssociation SevAssociation { get; set; }

    ISevAssociation SevAssociationBatch { get; set; }

    AutoRegType? AutoReg { get; set; }

    long? DelAfterReg { get; set; }

    ICollection<IProcessTask> ProcessTasks { get; set; }

    long? ApplyExecEds { get; set; }

    long? OrderNum { get; set; }

    string Specimen { get; set; }

    long? ApplyVisaEds { get; set; }

    long? ApplySignEds { get; set; }

    ICollection<IPrjRc> PrjRcVersions { get; set; }

    ICollection<IRefFile> RefFiles { get; set; }

    long? PrjYear { get; set; }

    PrjRcBusinessVersion? BusinessVersion { get; set; }

    long? AuthorOrgUnitKind { get; set; }

    string Numerator { get; set; }

    string PrjSecurgroup { get; set; }

    long? PrjDocIsnNum { get; set; }

    string PrjDocNum { get; set; }

    DateTime? PrjInnerDate { get; set; }

    long? PrjInnerYear { get; set; }

    string PrjInnerNum { get; set; }

    string FreeNumSearch { get; set; }

    string FreeNumSort { get; set; }

    long? InsWho { get; set; }

    DateTime? InsDate { get; set; }

    DateTime? ToRegDate { get; set; }

    ICollection<IPrjReturn> PrjReturns { get; set; }

    long? HasText { get; set; }

    long? HasFiles { get; set; }

    long? Category { get; set; }

    long? DocDirection { get; set; }

    string BeginText { get; set; }

    long? IsnNumBase { get; set; }

    string Prjsuf { get; set; }

    /// <summary>
    /// Typed with the concrete PrjTextRtf even on the interface, unlike the other navigations,
    /// which use interface types.
    /// </summary>
    PrjTextRtf TextRtf { get; set; }

    ICollection<IInventory> Inventories { get; set; }

    ICollection<ISevReport> SevReports { get; set; }

    ICollection<ISevSubscribe> SevSubscribes { get; set; }
}

[Display(Name = "PrjRc_name", ResourceType = typeof(Resources))]
internal class PrjRc : KeyedEntity, IPrjRc
{
    [Display(Name = "PrjRc_IsnPrj_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnPrj { get; set; }

    /// <summary>
    /// No ForeignKey attribute here, so EF Core conventions or model configuration decide how this
    /// reference is keyed.
    /// </summary>
    public ArPrjValue ArPrjValue { get; set; }

    IArPrjValue IPrjRc.ArPrjValue { get => ArPrjValue; set => ArPrjValue = (ArPrjValue)value; }

    [Display(Name = "PrjRc_IsnPrjBatch_name", ResourceType = typeof(Resources))]
    public long? IsnPrjBatch { get; set; }

    [Display(Name = "PrjRc_PrjStage_name", ResourceType = typeof(Resources))]
    public long? PrjStage { get; set; }

    [Display(Name = "PrjRc_CurrentFlag_name", ResourceType = typeof(Resources))]
    public long? CurrentFlag { get; set; }

    [Display(Name = "PrjRc_Securlevel_name", ResourceType = typeof(Resources))]
    public long? Securlevel { get; set; }

    [Display(Name = "PrjRc_DueDocgroup_name", ResourceType = typeof(Resources))]
    public string DueDocgroup { get; set; }

    [Display(Name = "PrjRc_IsnPrjStage_name", ResourceType = typeof(Resources))]
    public long? IsnPrjStage { get; set; }

    /// <summary>
    /// Starts as an empty list, so a fresh entity never reads null until someone assigns null
    /// through a setter.
    /// </summary>
    public List<PrjVisaSign> PrjVisaSigns { get; set; } = new();

    /// <summary>
    /// Each get builds a new adapter over the current list. A set replaces the list with a copy
    /// made by Cast, which throws InvalidCastException on any element that is not a PrjVisaSign.
    /// The other adapted collections below follow the same pattern.
    /// </summary>
    ICollection<IPrjVisaSign> IPrjRc.PrjVisaSigns { get => new CollectionAdapter<PrjVisaSign, IPrjVisaSign>(PrjVisaSigns); set => PrjVisaSigns = value?.Cast<PrjVisaSign>().ToList(); }

    [Display(Name = "PrjRc_FreeNum_name", ResourceType = typeof(Resources))]
    public string FreeNum { get; set; }

    [Display(Name = "PrjRc_PrjDate_name", ResourceType = typeof(Resources))]
    public DateTime PrjDate { get; set; }

    [Display(Name = "PrjRc_PrjVersion_name", ResourceType = typeof(Resources))]
    public long? PrjVersion { get; set; }

    /// <summary>
    /// InverseProperty ties this list to the PrjRc navigation on PrjExec, so EF treats both as one
    /// relationship.
    /// </summary>
    [InverseProperty("PrjRc")]
    public List<PrjExec> PrjExecs { get; set; } = new();

    ICollection<IPrjExec> IPrjRc.PrjExecs { get => new CollectionAdapter<PrjExec, IPrjExec>(PrjExecs); set => PrjExecs = value?.Cast<PrjExec>().ToList(); }

    [InverseProperty("PrjRc")]
    public List<PrjRefRubric> PrjRefRubrics { get; set; } = new();

    ICollection<IPrjRefRubric> IPrjRc.PrjRefRubrics { get => new CollectionAdapter<PrjRefRubric, IPrjRefRubric>(PrjRefRubrics); set => PrjRefRubrics = value?.Cast<PrjRefRubric>().ToList(); }

    [InverseProperty("PrjRc")]
    public List<PrjRefSend> PrjRefSends { get; set; } = new();

    ICollection<IPrjRefSend> IPrjRc.PrjRefSends { get => new CollectionAdapter<PrjRefSend, IPrjRefSend>(PrjRefSends); set => PrjRefSends = value?.Cast<PrjRefSend>().ToList(); }

    /// <summary>
    /// Securlevel does double duty: it is a stored column and also the key used to load SecurityCl.
    /// </summary>
    [ForeignKey(nameof(Securlevel))]
    public SecurityCl SecurityCl { get; set; }

    ISecurityCl IPrjRc.SecurityCl { get => SecurityCl; set => SecurityCl = (SecurityCl)value; }

    /// <summary>
    /// No key attribute, so the relationship to DosPrj is resolved by convention or configuration.
    /// </summary>
    public DosPrj DosPrj { get; set; }

    IDosPrj IPrjRc.DosPrj { get => DosPrj; set => DosPrj = (DosPrj)value; }

    [Display(Name = "PrjRc_EDocument_name", ResourceType = typeof(Resources))]
    public long? EDocument { get; set; }

    [Display(Name = "PrjRc_IsnNomenkl_name", ResourceType = typeof(Resources))]
    public long? IsnNomenkl { get; set; }

    [Display(Name = "PrjRc_IsnDocvid_name", ResourceType = typeof(Resources))]
    public long? IsnDocvid { get; set; }

    [Display(Name = "PrjRc_Consists_name", ResourceType = typeof(Resources))]
    public string Consists { get; set; }

    [Display(Name = "PrjRc_Annotat_name", ResourceType = typeof(Resources))]
    public string Annotat { get; set; }

    [Display(Name = "PrjRc_Note_name", ResourceType = typeof(Resources))]
    public string Note { get; set; }

    /// <summary>
    /// ForeignKey on a collection names the key column on the child: each RefLink whose IsnRefDoc
    /// equals this IsnPrj belongs to this list.
    /// </summary>
    [ForeignKey("IsnRefDoc")]
    public List<RefLink> RefLinks { get; set; } = new();

    ICollection<IRefLink> IPrjRc.RefLinks { get => new CollectionAdapter<RefLink, IRefLink>(RefLinks); set => RefLinks = value?.Cast<RefLink>().ToList(); }

    [Display(Name = "PrjRc_PlanDate_name", ResourceType = typeof(Resources))]
    public DateTime? PlanDate { get; set; }

    [Display(Name = "PrjRc_RegNumber_name", ResourceType = typeof(Resources))]
    public string RegNumber { get; set; }

    [Display(Name = "PrjRc_IsnPrjDoc_name", ResourceType = typeof(Resources))]
    public long? IsnPrjDoc { get; set; }

    /// <summary>
    /// NotMapped: never loaded or saved by EF, so it stays null unless code assigns it after
    /// loading.
    /// </summary>
    [NotMapped]
    public ISevAssociation SevAssociation { get; set; }

    [NotMapped]
    public ISevAssociation SevAssociationBatch { get; set; }

    [Display(Name = "PrjRc_AutoReg_name", ResourceType = typeof(Resources))]
    public AutoRegType? AutoReg { get; set; }

    [Display(Name = "PrjRc_DelAfterReg_name", ResourceType = typeof(Resources))]
    public long? DelAfterReg { get; set; }

    /// <summary>
    /// Loads every ProcessTask whose IsnObj equals this IsnPrj. That includes derived tasks such as
    /// PrjPrepTask and PrjSignTask.
    /// </summary>
    [ForeignKey("IsnObj")]
    public List<ProcessTask> ProcessTasks { get; set; } = new();

    ICollection<IProcessTask> IPrjRc.ProcessTasks { get => new CollectionAdapter<ProcessTask, IProcessTask>(ProcessTasks); set => ProcessTasks = value?.Cast<ProcessTask>().ToList(); }

    [Display(Name = "PrjRc_ApplyExecEds_name", ResourceType = typeof(Resources))]
    public long? ApplyExecEds { get; set; }

    [Display(Name = "PrjRc_OrderNum_name", ResourceType = typeof(Resources))]
    public long? OrderNum { get; set; }

    [Display(Name = "PrjRc_Specimen_name", ResourceType = typeof(Resources))]
    public string Specimen { get; set; }

    [Display(Name = "PrjRc_ApplyVisaEds_name", ResourceType = typeof(Resources))]
    public long? ApplyVisaEds { get; set; }

    [Display(Name = "PrjRc_ApplySignEds_name", ResourceType = typeof(Resources))]
    public long? ApplySignEds { get; set; }

    /// <summary>
    /// These NotMapped collections already use interface element types, so they need no adapter.
    /// They start empty and are never filled from storage.
    /// </summary>
    [NotMapped]
    public ICollection<IPrjRc> PrjRcVersions { get; set; } = new List<IPrjRc>();

    [NotMapped]
    public ICollection<IRefFile> RefFiles { get; set; } = new List<IRefFile>();

    [Display(Name = "PrjRc_PrjYear_name", ResourceType = typeof(Resources))]
    public long? PrjYear { get; set; }

    [Display(Name = "PrjRc_BusinessVersion_name", ResourceType = typeof(Resources))]
    public PrjRcBusinessVersion? BusinessVersion { get; set; }

    [Display(Name = "PrjRc_AuthorOrgUnitKind_name", ResourceType = typeof(Resources))]
    public long? AuthorOrgUnitKind { get; set; }

    [Display(Name = "PrjRc_Numerator_name", ResourceType = typeof(Resources))]
    public string Numerator { get; set; }

    [Display(Name = "PrjRc_PrjSecurgroup_name", ResourceType = typeof(Resources))]
    public string PrjSecurgroup { get; set; }

    [Display(Name = "PrjRc_PrjDocIsnNum_name", ResourceType = typeof(Resources))]
    public long? PrjDocIsnNum { get; set; }

    [Display(Name = "PrjRc_PrjDocNum_name", ResourceType = typeof(Resources))]
    public string PrjDocNum { get; set; }

    [Display(Name = "PrjRc_PrjInnerDate_name", ResourceType = typeof(Resources))]
    public DateTime? PrjInnerDate { get; set; }

    [Display(Name = "PrjRc_PrjInnerYear_name", ResourceType = typeof(Resources))]
    public long? PrjInnerYear { get; set; }

    [Display(Name = "PrjRc_PrjInnerNum_name", ResourceType = typeof(Resources))]
    public string PrjInnerNum { get; set; }

    [Display(Name = "PrjRc_FreeNumSearch_name", ResourceType = typeof(Resources))]
    public string FreeNumSearch { get; set; }

    [Display(Name = "PrjRc_FreeNumSort_name", ResourceType = typeof(Resources))]
    public string FreeNumSort { get; set; }

    [Display(Name = "PrjRc_InsWho_name", ResourceType = typeof(Resources))]
    public long? InsWho { get; set; }

    [Display(Name = "PrjRc_InsDate_name", ResourceType = typeof(Resources))]
    public DateTime? InsDate { get; set; }

    [Display(Name = "PrjRc_ToRegDate_name", ResourceType = typeof(Resources))]
    public DateTime? ToRegDate { get; set; }

    /// <summary>
    /// Paired with PrjReturn.PrjRc, whose key column is PrjReturn.IsnPrj.
    /// </summary>
    [InverseProperty("PrjRc")]
    public List<PrjReturn> PrjReturns { get; set; } = new();

    ICollection<IPrjReturn> IPrjRc.PrjReturns { get => new CollectionAdapter<PrjReturn, IPrjReturn>(PrjReturns); set => PrjReturns = value?.Cast<PrjReturn>().ToList(); }

    [Display(Name = "PrjRc_HasText_name", ResourceType = typeof(Resources))]
    public long? HasText { get; set; }

    [Display(Name = "PrjRc_HasFiles_name", ResourceType = typeof(Resources))]
    public long? HasFiles { get; set; }

    [Display(Name = "PrjRc_Category_name", ResourceType = typeof(Resources))]
    public long? Category { get; set; }

    [Display(Name = "PrjRc_DocDirection_name", ResourceType = typeof(Resources))]
    public long? DocDirection { get; set; }

    [Display(Name = "PrjRc_BeginText_name", ResourceType = typeof(Resources))]
    public string BeginText { get; set; }

    [Display(Name = "PrjRc_IsnNumBase_name", ResourceType = typeof(Resources))]
    public long? IsnNumBase { get; set; }

    [Display(Name = "PrjRc_Prjsuf_name", ResourceType = typeof(Resources))]
    public string Prjsuf { get; set; }

    [Display(Name = "PrjRc_TextRtf_name", ResourceType = typeof(Resources))]
    public PrjTextRtf TextRtf { get; set; }

    [NotMapped]
    public ICollection<IInventory> Inventories { get; set; } = new List<IInventory>();

    [NotMapped]
    public ICollection<ISevReport> SevReports { get; set; } = new List<ISevReport>();

    [NotMapped]
    public ICollection<ISevSubscribe> SevSubscribes { get; set; } = new List<ISevSubscribe>();
}
