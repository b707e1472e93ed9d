using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.Model;

/// <summary>
/// The module's view of the database: a query per table and a factory per entity that the code
/// creates.
/// </summary>
public interface IDataContext : IDbContext
{
    IQueryable<IArCitizenValue> ArCitizenValues { get; }

    IQueryable<IArDescript> ArDescripts { get; }

    IQueryable<IArDocgroup> ArDocgroups { get; }

    IQueryable<IArOrganizValue> ArOrganizValues { get; }

    IQueryable<IArValueList> ArValueLists { get; }

    IQueryable<IBrirariaObject> BrirariaObjects { get; }

    IQueryable<IBufFolder> BufFolders { get; }

    IQueryable<IBufMessage> BufMessages { get; }

    IQueryable<IBufUserFolder> BufUserFolders { get; }

    IQueryable<ICaCategory> CaCategories { get; }

    IQueryable<ICabinet> Cabinets { get; }

    IQueryable<ICalendarCl> CalendarCls { get; }

    IQueryable<ICitizenEmail> CitizenEmails { get; }

    IQueryable<IContact> Contacts { get; }

    IQueryable<ICustomStorage> CustomStorages { get; }

    IQueryable<IDepartment> Departments { get; }

    IQueryable<IDgFileCategory> DgFileCategory { get; }

    IQueryable<IDgFileConstraint> DgFileConstraints { get; }

    IQueryable<IDocDefaultValue> DocDefaultValues { get; }

    IQueryable<IDocDeleted> DocsDeleted { get; }

    IQueryable<IDocExe> DocExes { get; }

    IQueryable<IDocFolderItem> DocFolderItems { get; }

    IQueryable<IDocRc> DocRcs { get; }

    IQueryable<IDocRcReadView> DocRcReadViews { get; }

    IQueryable<IDocSign> DocSigns { get; }

    IQueryable<IDocTemplates> DocTemplates { get; }

    IQueryable<IDocWho> DocWhos { get; }

    IQueryable<IDocgroupCl> DocgroupCls { get; }

    IQueryable<IDosAcl> DosAcls { get; }

    IQueryable<IDosDoc> DosDocs { get; }

    IQueryable<IDosFolderItem> DosFolderItems { get; }

    IQueryable<IDosJournal> DosJournals { get; }

    IQueryable<IDosStatusCl> DosStatusCls { get; }

    IQueryable<IDossier> Dossiers { get; }

    IQueryable<IDossierReadView> DossierReadViews { get; }

    IQueryable<IEvntFeed> EvntFeeds { get; }

    IQueryable<IExtProt> ExtProts { get; }

    IQueryable<IFileCategoryCl> FileCategoryCls { get; }

    IQueryable<IFolder> Folders { get; }

    IQueryable<IFormatCl> FormatCls { get; }

    IQueryable<IJournal> Journals { get; }

    IQueryable<ILibFilelink> LibFilelinks { get; }

    IQueryable<ILibLibrary> LibLibraries { get; }

    IQueryable<ILibParam> LibParams { get; }

    IQueryable<ILinkCl> LinkCls { get; }

    IQueryable<IMedoParticipant> MedoParticipants { get; }

    IQueryable<IOrganizCl> OrganizCls { get; }

    IQueryable<IPrjDefaultValue> PrjDefaultValues { get; }

    IQueryable<IPrjExec> PrjExecs { get; }

    IQueryable<IPrjFolderItem> PrjFolderItems { get; }

    IQueryable<IPrjRc> PrjRcs { get; }

    IQueryable<IPrjRcReadView> PrjRcReadViews { get; }

    IQueryable<IPrjRefRubric> PrjRefRubrics { get; }

    IQueryable<IPrjRefSend> PrjRefSends { get; }

    IQueryable<IPrjVisaSign> PrjVisaSigns { get; }

    IQueryable<IProt> Prots { get; }

    IQueryable<IRefCorresp> RefCorresps { get; }

    IQueryable<IRefFile> RefFiles { get; }

    IQueryable<IRefFileAccess> RefFileAccesses { get; }

    IQueryable<IRefFileEds> RefFileEds { get; }

    IQueryable<IRefFileListBufMessageReadView> RefFileListBufMessageReadViews { get; }

    IQueryable<IRefFileListResolutionReadView> RefFileListResolutionReadViews { get; }

    IQueryable<IRefFileListTempRcReadView> RefFileListTempRcReadViews { get; }

    IQueryable<IRefFilePrjReadView> RefFilePrjReadViews { get; }

    IQueryable<IRefLetter> RefLetters { get; }

    IQueryable<IRefLink> RefLinks { get; }

    IQueryable<IRefRubric> RefRubrics { get; }

    IQueryable<IRefSend> RefSends { get; }

    IQueryable<IRefSoisp> RefSoisps { get; }

    IQueryable<IRefVisa> RefVisas { get; }

    IQueryable<IRegionCl> RegionCls { get; }

    IQueryable<IResolution> Resolutions { get; }

    IQueryable<IResolutionReadShortView> ResolutionReadShortViews { get; }

    IQueryable<IRubricCl> RubricCls { get; }

    IQueryable<ISendPackage> SendPackages { get; }

    IQueryable<ISevRule> SevRules { get; }

    IQueryable<IUfolder> Ufolders { get; }

    IQueryable<IUfolderAccess> UfolderAccesses { get; }

    IQueryable<IUserCabinet> UserCabinets { get; }

    IQueryable<IUserCard> UserCards { get; }

    IQueryable<IUserCardDocgroup> UserCardDocgroups { get; }

    IQueryable<IUserCl> UserCls { get; }

    IQueryable<IUserDep> UserDeps { get; }

    IQueryable<IUserDocgroupAccess> UserDocgroupAccesses { get; }

    IQueryable<IUserFilesecur> UserFilesecurs { get; }

    IQueryable<IUserLists> UserLists { get; }

    IQueryable<IUserOrganiz> UserOrganizs { get; }

    IQueryable<IUserParms> UserParms { get; }

    IQueryable<IUserRightDocgroup> UserRightDocgroups { get; }

    IQueryable<IUserSecur> UserSecurs { get; }

    IQueryable<IUserTech> UserTeches { get; }

    IQueryable<IWapiSessionStore> WapiSessionStores { get; }
    IQueryable<IArRcValue> ArRcValues { get; }

    IQueryable<IForward> Forwards { get; }

    IQueryable<IInventory> Inventories { get; }

    IQueryable<INtfyIndSubscription> NtfyIndSubscriptions { get; }

    IQueryable<INumcreation> Numcreations { get; }

    IAddress CreateAddress();

    IContact CreateContact();

    ICustomStorage CreateCustomStorage();

    IDocExe CreateDocExe();

    IDocRc CreateDocRc();

    IDocSign CreateDocSign();

    IDocWho CreateDocWho();

    IDosDoc CreateDosDoc();

    IDosFolderItem CreateDosFolderItem();

    IEvntQueueItem CreateEvntQueueItem();

    IExtProt CreateExtProt();

    IFolder CreateFolder();

    IPrjFolderItem CreatePrjFolderItem();

    IPrjReturn CreatePrjReturn();

    IProtInfo CreateProtInfo();

    IProtWrite CreateProtWrite();

    IRefCorresp CreateRefCorresp();

    IRefFile CreateRefFile();

    IRefFileAccess CreateRefFileAccess();

    IRefFileEds CreateRefFileEds();

    IRefLetter CreateRefLetter();

    IRefLink CreateRefLink();

    IRefRubric CreateRefRubric();

    IRefSend CreateRefSend();

    IRefSoisp CreateRefSoisp();

    IRefVisa CreateRefVisa();

    IUserParms CreateUserParms();

    IWapiSessionStore CreateWapiSessionStore();
    IArRcValue CreateArRcValue();
    IDocFolderItem CreateDocFolderItem();
    IForward CreateForward();
    IJournal CreateJournal();
    INtfyIndSubscription CreateNtfyIndSubscription();
    IRefAccessCard CreateRefAccessCard();

    /// <summary>
    /// A new, untracked entity of the class that implements the entity interface.
    /// </summary>
    IKeyedEntity Create(Type entityInterface);
}
