/*
 * Defines the single contract through which the module reads and creates its stored entities,
 * built on IDbContext. Every query and factory is typed by a public interface, while the entity
 * classes behind them are internal, so code outside the assembly never names a concrete type.
 * Reads go through the IQueryable properties, and new rows start from the Create methods. Because
 * the entities' explicit interface setters cast navigations back to the concrete classes, related
 * objects must come from these factories or queries, not from other implementations of the
 * interfaces.
 */
using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.Model;

/// <summary>
/// The module's view of the database: a query per table and a factory per entity that the code
/// creates.
/// </summary>
public interface IDataContext : IDbContext
{
    /// <summary>
    /// Each property is an IQueryable, so Where, Select and similar operators compose into one
    /// query that runs only when the result is enumerated; elements arrive typed as the entity
    /// interfaces.
    /// </summary>
    IQueryable<IArCitizenValue> ArCitizenValues { get; }

    IQueryable<IArDescript> ArDescripts { get; }

    IQueryable<IArDocgroup> ArDocgroups { get; }

    IQueryable<IArOrganizValue> ArOrganizValues { get; }

    IQueryable<IArPrjValue> ArPrjValues { get; }

    IQueryable<IArRcValue> ArRcValues { get; }

    IQueryable<IArRubricValue> ArRubricValues { get; }

    IQueryable<IArValueList> ArValueLists { get; }

    IQueryable<IAutonumCtrl> AutonumCtrls { get; }

    IQueryable<IBrirariaObject> BrirariaObjects { get; }

    IQueryable<IBufFolder> BufFolders { get; }

    IQueryable<IBufMessage> BufMessages { get; }

    IQueryable<IBufUserFolder> BufUserFolders { get; }

    IQueryable<ICaCategory> CaCategories { get; }

    /// <summary>
    /// Folder rows point at these cabinets through their IsnCabinet key.
    /// </summary>
    IQueryable<ICabinet> Cabinets { get; }

    IQueryable<ICalendarCl> CalendarCls { get; }

    IQueryable<ICitizenEmail> CitizenEmails { get; }

    IQueryable<IContact> Contacts { get; }

    IQueryable<ICustomStorage> CustomStorages { get; }

    IQueryable<IDeloBlob> DeloBlobs { get; }

    IQueryable<IDeloBlobContents> DeloBlobContents { get; }

    /// <summary>
    /// Journal refers to Department twice, once through the string DueAdresat and once through the
    /// string DueCorresp.
    /// </summary>
    IQueryable<IDepartment> Departments { get; }

    IQueryable<IDepartmentRepl> DepartmentRepls { get; }

    IQueryable<IDgFileCategory> DgFileCategory { get; }

    IQueryable<IDgFileConstraint> DgFileConstraints { get; }

    IQueryable<IDocDefaultValue> DocDefaultValues { get; }

    IQueryable<IDocDeleted> DocsDeleted { get; }

    IQueryable<IDocExe> DocExes { get; }

    IQueryable<IDocFolderItem> DocFolderItems { get; }

    /// <summary>
    /// Forward and Journal rows reach a DocRc through their nullable IsnDoc keys.
    /// </summary>
    IQueryable<IDocRc> DocRcs { get; }

    /// <summary>
    /// The ReadView types, such as this one, have a query here but no Create method, so this
    /// interface offers no way to start a new one.
    /// </summary>
    IQueryable<IDocRcReadView> DocRcReadViews { get; }

    IQueryable<IDocSign> DocSigns { get; }

    IQueryable<IDocTemplates> DocTemplates { get; }

    IQueryable<IDocWho> DocWhos { get; }

    IQueryable<IDocgroupCl> DocgroupCls { get; }

    IQueryable<IDocgroupClAddition> DocgroupClAdditions { get; }

    IQueryable<IDosAcl> DosAcls { get; }

    IQueryable<IDosDoc> DosDocs { get; }

    IQueryable<IDosFolderItem> DosFolderItems { get; }

    IQueryable<IDosJournal> DosJournals { get; }

    IQueryable<IDosNumcreation> DosNumcreations { get; }

    IQueryable<IDosPrj> DosPrjs { get; }

    IQueryable<IDosStatusCl> DosStatusCls { get; }

    IQueryable<IDossier> Dossiers { get; }

    IQueryable<IDossierReadView> DossierReadViews { get; }

    IQueryable<IEvntFeed> EvntFeeds { get; }

    IQueryable<IEvntObserved> EvntObserveds { get; }

    IQueryable<IExtProt> ExtProts { get; }

    /// <summary>
    /// For FileCategoryCls, FormatCls and LinkCls, SevAssociation is NotMapped, so these queries
    /// never fill it from the database, and filtering on it cannot be translated to SQL.
    /// </summary>
    IQueryable<IFileCategoryCl> FileCategoryCls { get; }

    /// <summary>
    /// FileContents is keyed by IsnRefFile and Ordernum together, so all rows for one IsnRefFile
    /// are found by filtering on it and can be put in key order by sorting on Ordernum.
    /// </summary>
    IQueryable<IFileContents> FileContents { get; }

    IQueryable<IFolder> Folders { get; }

    IQueryable<IFormatCl> FormatCls { get; }

    IQueryable<IForward> Forwards { get; }

    IQueryable<IInventory> Inventories { get; }

    IQueryable<IJournal> Journals { get; }

    IQueryable<ILibFilelink> LibFilelinks { get; }

    /// <summary>
    /// The LibParams of a LibLibrary are the LibParam rows whose IsnLibrary matches its key, as
    /// paired by the inverse navigation declared on LibLibrary.
    /// </summary>
    IQueryable<ILibLibrary> LibLibraries { get; }

    IQueryable<ILibParam> LibParams { get; }

    /// <summary>
    /// Each LinkCl refers to another LinkCl through its required IsnPareLink, so these rows form a
    /// self-referencing set.
    /// </summary>
    IQueryable<ILinkCl> LinkCls { get; }

    IQueryable<IMedoParticipant> MedoParticipants { get; }

    IQueryable<INtfyIndSubscription> NtfyIndSubscriptions { get; }

    IQueryable<INumcreation> Numcreations { get; }

    IQueryable<INumerator> Numerators { get; }

    IQueryable<IOrganizCl> OrganizCls { get; }

    IQueryable<IPrjDefaultValue> PrjDefaultValues { get; }

    IQueryable<IPrjEndorseTask> PrjEndorseTasks { get; }

    IQueryable<IPrjExec> PrjExecs { get; }

    IQueryable<IPrjFolderItem> PrjFolderItems { get; }

    IQueryable<IPrjForum> PrjForums { get; }

    IQueryable<IPrjNumcreation> PrjNumcreations { get; }

    IQueryable<IPrjPrepTask> PrjPrepTasks { get; }

    IQueryable<IPrjRc> PrjRcs { get; }

    IQueryable<IPrjRcReadView> PrjRcReadViews { get; }

    IQueryable<IPrjRefRubric> PrjRefRubrics { get; }

    IQueryable<IPrjRefSend> PrjRefSends { get; }

    IQueryable<IPrjReturn> PrjReturns { get; }

    IQueryable<IPrjSignTask> PrjSignTasks { get; }

    IQueryable<IPrjVisaSign> PrjVisaSigns { get; }

    IQueryable<IProcessTask> ProcessTasks { get; }

    IQueryable<IProcessTaskCompetitor> ProcessTaskCompetitors { get; }

    IQueryable<IProcessTaskStatusCl> ProcessTaskStatusCls { get; }

    IQueryable<IProt> Prots { get; }

    IQueryable<IRefCorresp> RefCorresps { get; }

    IQueryable<IRefFile> RefFiles { get; }

    IQueryable<IRefFileAccess> RefFileAccesses { get; }

    IQueryable<IRefFileEds> RefFileEds { get; }

    IQueryable<IRefFileListBufMessageReadView> RefFileListBufMessageReadViews { get; }

    IQueryable<IRefFileListResolutionReadView> RefFileListResolutionReadViews { get; }

    IQueryable<IRefFileListTempRcReadView> RefFileListTempRcReadViews { get; }

    IQueryable<IRefFilePrjReadView> RefFilePrjReadViews { get; }

    IQueryable<IRefFileReadView> RefFileReadViews { get; }

    IQueryable<IRefLetter> RefLetters { get; }

    IQueryable<IRefLink> RefLinks { get; }

    IQueryable<IRefLinkOwner> RefLinkOwners { get; }

    IQueryable<IRefRubric> RefRubrics { get; }

    IQueryable<IRefSend> RefSends { get; }

    IQueryable<IRefSoisp> RefSoisps { get; }

    IQueryable<IRefUfolder> RefUfolders { get; }

    IQueryable<IRefVisa> RefVisas { get; }

    IQueryable<IRegionCl> RegionCls { get; }

    IQueryable<IReportClaim> ReportClaims { get; }

    IQueryable<IReportResult> ReportResults { get; }

    IQueryable<IResolution> Resolutions { get; }

    IQueryable<IResolutionReadShortView> ResolutionReadShortViews { get; }

    IQueryable<IRubricCl> RubricCls { get; }

    IQueryable<ISendPackage> SendPackages { get; }

    IQueryable<ISevReport> SevReports { get; }

    IQueryable<ISevRule> SevRules { get; }

    IQueryable<ISgroup> Sgroups { get; }

    IQueryable<ISrchRequest> SrchRequests { get; }

    IQueryable<ISstuDecisionHistory> SstuDecisionHistories { get; }

    IQueryable<ITolk> Tolks { get; }

    IQueryable<IUfolder> Ufolders { get; }

    IQueryable<IUfolderAccess> UfolderAccesses { get; }

    IQueryable<IUserAuthExternalId> UserAuthExternalIds { get; }

    IQueryable<IUserCabinet> UserCabinets { get; }

    IQueryable<IUserCard> UserCards { get; }

    IQueryable<IUserCardDocgroup> UserCardDocgroups { get; }

    IQueryable<IUserCl> UserCls { get; }

    IQueryable<IUserDep> UserDeps { get; }

    IQueryable<IUserDocgroupAccess> UserDocgroupAccesses { get; }

    IQueryable<IUserFilesecur> UserFilesecurs { get; }

    /// <summary>
    /// ListItems rows belong to a UserLists entry through their IsnList key.
    /// </summary>
    IQueryable<IUserLists> UserLists { get; }

    IQueryable<IUserOrganiz> UserOrganizs { get; }

    IQueryable<IUserParms> UserParms { get; }

    IQueryable<IUserRightDocgroup> UserRightDocgroups { get; }

    IQueryable<IUserSecur> UserSecurs { get; }

    IQueryable<IUserTech> UserTeches { get; }

    IQueryable<IWapiSession> WapiSessions { get; }

    IQueryable<IWapiSessionStore> WapiSessionStores { get; }
    /// <summary>
    /// The factories cover the entity types the module writes. Some, such as IAddress,
    /// IEvntQueueItem, IProtWrite and ITempRc, have a factory but no query property here, while
    /// classifier queries such as FileCategoryCls, FormatCls and LinkCls have no factory.
    /// </summary>
    IAddress CreateAddress();

    IArPrjValue CreateArPrjValue();

    IArRcValue CreateArRcValue();

    IArRubricValue CreateArRubricValue();

    IContact CreateContact();

    ICustomStorage CreateCustomStorage();

    IDocExe CreateDocExe();

    IDocFolderItem CreateDocFolderItem();

    /// <summary>
    /// An IDocRc assigned to Forward.DocRc or Journal.DocRc must be an instance of the DocRc class,
    /// because both setters cast to it.
    /// </summary>
    IDocRc CreateDocRc();

    IDocSign CreateDocSign();

    IDocWho CreateDocWho();

    IDosAcl CreateDosAcl();

    IDosDoc CreateDosDoc();

    IDosFolderItem CreateDosFolderItem();

    IDosJournal CreateDosJournal();

    IDosPrj CreateDosPrj();

    IDosRubric CreateDosRubric();

    IDossier CreateDossier();

    IEvntQueueItem CreateEvntQueueItem();

    IExtProt CreateExtProt();

    IFolder CreateFolder();

    IForward CreateForward();

    IJournal CreateJournal();

    INtfyIndSubscription CreateNtfyIndSubscription();

    IPrjExec CreatePrjExec();

    IPrjFolderItem CreatePrjFolderItem();

    IPrjRc CreatePrjRc();

    IPrjReturn CreatePrjReturn();

    IPrjVisaSign CreatePrjVisaSign();

    IProlongation CreateProlongation();

    IProtInfo CreateProtInfo();

    IProtWrite CreateProtWrite();

    IRefAccessCard CreateRefAccessCard();

    IRefCorresp CreateRefCorresp();

    IRefFile CreateRefFile();

    IRefFileAccess CreateRefFileAccess();

    IRefFileEds CreateRefFileEds();

    IRefLetter CreateRefLetter();

    IRefLink CreateRefLink();

    IRefLinkOwner CreateRefLinkOwner();

    IRefRubric CreateRefRubric();

    IRefSend CreateRefSend();

    IRefSoisp CreateRefSoisp();

    IRefVisa CreateRefVisa();

    ISstuDecisionHistory CreateSstuDecisionHistory();

    ITempRc CreateTempRc();

    ITolk CreateTolk();

    IUserCardDocgroup CreateUserCardDocgroup();

    IUserLists CreateUserLists();

    IUserParms CreateUserParms();

    IUserTech CreateUserTech();

    IWapiSessionStore CreateWapiSessionStore();

    /// <summary>
    /// A new, untracked entity of the class that implements the entity interface.
    /// </summary>
    IKeyedEntity Create(Type entityInterface);
}
