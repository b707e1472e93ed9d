/*
 * Completes DataContext's IDataContext implementation in three parts. Queryable properties hand
 * out EF Core's set for each concrete entity class, typed as its public interface. CreateX factory
 * methods ask Create for a new object by interface type and cast it back. The EntityTypes array
 * names every concrete entity class. All members are explicit interface implementations or
 * private, so outside code reaches them only through an IDataContext reference, and callers build
 * queries and new entities entirely in terms of the interfaces while the entity classes stay
 * internal.
 */
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Model;

public partial class DataContext
{
    /// <summary>
    /// Set&lt;ArCitizenValue&gt;() returns EF Core's set for the class, which is an
    /// IQueryable&lt;ArCitizenValue&gt;. Because IQueryable&lt;T&gt; is covariant in T, it converts
    /// to IQueryable&lt;IArCitizenValue&gt; by reference, with no wrapper and no copy. That
    /// conversion compiles only while the class implements the interface, so each line of this kind
    /// stops the build if an entity class drops its interface. No database work happens here; a
    /// query composed on the result runs only when it is enumerated.
    /// </summary>
    IQueryable<IArCitizenValue> IDataContext.ArCitizenValues => Set<ArCitizenValue>();

    /// <summary>
    /// As an explicit interface implementation, this member has no name on DataContext's own
    /// surface. Code holding a DataContext variable must go through IDataContext to call it, and
    /// the same holds for every queryable and factory member below.
    /// </summary>
    IQueryable<IArDescript> IDataContext.ArDescripts => Set<ArDescript>();

    IQueryable<IArDocgroup> IDataContext.ArDocgroups => Set<ArDocgroup>();

    IQueryable<IArOrganizValue> IDataContext.ArOrganizValues => Set<ArOrganizValue>();

    IQueryable<IArPrjValue> IDataContext.ArPrjValues => Set<ArPrjValue>();

    IQueryable<IArRcValue> IDataContext.ArRcValues => Set<ArRcValue>();

    IQueryable<IArRubricValue> IDataContext.ArRubricValues => Set<ArRubricValue>();

    IQueryable<IArValueList> IDataContext.ArValueLists => Set<ArValueList>();

    IQueryable<IAutonumCtrl> IDataContext.AutonumCtrls => Set<AutonumCtrl>();

    IQueryable<IBrirariaObject> IDataContext.BrirariaObjects => Set<BrirariaObject>();

    /// <summary>
    /// The BufRule and BufUserFolder classes point into this set through their IsnFolder foreign
    /// keys, so an IsnFolder value on one of those rows is either null or matches the key of one
    /// BufFolder row here.
    /// </summary>
    IQueryable<IBufFolder> IDataContext.BufFolders => Set<BufFolder>();

    IQueryable<IBufMessage> IDataContext.BufMessages => Set<BufMessage>();

    /// <summary>
    /// Rows here hold IsnFolder, which leads to a BufFolder, and IsnUser, which has no declared
    /// relation. Filtering this set on an IsnUser value yields that value's rows, and each one
    /// resolves to its folder through IsnFolder.
    /// </summary>
    IQueryable<IBufUserFolder> IDataContext.BufUserFolders => Set<BufUserFolder>();

    /// <summary>
    /// A lookup by IsnCaCategory hits the primary key declared with [Key] on CaCategory and gives
    /// at most one row. IsnEdsCategory is only a column with no navigation, so reaching a related
    /// row needs an explicit join on it.
    /// </summary>
    IQueryable<ICaCategory> IDataContext.CaCategories => Set<CaCategory>();

    /// <summary>
    /// Cabinet.Folders carries InverseProperty("Cabinet"), so each cabinet's folders are the Folder
    /// rows whose Cabinet navigation points back at it. Those same rows can also be reached
    /// directly through the Folders root below.
    /// </summary>
    IQueryable<ICabinet> IDataContext.Cabinets => Set<Cabinet>();

    /// <summary>
    /// CalendarCl is keyed by DateCalendar and DateType together, so a filter must use both to get
    /// a single row. A filter on the date alone may return, for example, two rows for the same day
    /// that differ only in DateType.
    /// </summary>
    IQueryable<ICalendarCl> IDataContext.CalendarCls => Set<CalendarCl>();

    /// <summary>
    /// Each row here names its citizen through IsnCitizen and exposes the Citizen navigation, so a
    /// citizen's e-mail rows are found by filtering this set on that citizen's IsnCitizen value.
    /// </summary>
    IQueryable<ICitizenEmail> IDataContext.CitizenEmails => Set<CitizenEmail>();

    /// <summary>
    /// Contact rows link to OrganizCls through IsnOrganiz. A contact whose IsnOrganiz is null
    /// matches no OrganizCl row, so an inner join from here to OrganizCls drops that contact.
    /// </summary>
    IQueryable<IContact> IDataContext.Contacts => Set<Contact>();

    /// <summary>
    /// CustomStorage's key is ValueId plus Ordernum, so filtering on ValueId alone can yield
    /// several rows, one per Ordernum, for example ('X', 1) and ('X', 2). Only both values together
    /// pick a single row.
    /// </summary>
    IQueryable<ICustomStorage> IDataContext.CustomStorages => Set<CustomStorage>();

    IQueryable<IDeloBlob> IDataContext.DeloBlobs => Set<DeloBlob>();

    IQueryable<IDeloBlobContents> IDataContext.DeloBlobContents => Set<DeloBlobContents>();

    IQueryable<IDepartment> IDataContext.Departments => Set<Department>();

    IQueryable<IDepartmentRepl> IDataContext.DepartmentRepls => Set<DepartmentRepl>();

    /// <summary>
    /// The property name is singular while the set holds many DgFileCategory rows; the type
    /// argument of Set, not the member name, chooses the set.
    /// </summary>
    IQueryable<IDgFileCategory> IDataContext.DgFileCategory => Set<DgFileCategory>();

    IQueryable<IDgFileConstraint> IDataContext.DgFileConstraints => Set<DgFileConstraint>();

    IQueryable<IDocDefaultValue> IDataContext.DocDefaultValues => Set<DocDefaultValue>();

    /// <summary>
    /// The member name DocsDeleted and the class name DocDeleted differ. Callers use the interface
    /// name, and the mapping is fixed by the type argument.
    /// </summary>
    IQueryable<IDocDeleted> IDataContext.DocsDeleted => Set<DocDeleted>();

    IQueryable<IDocExe> IDataContext.DocExes => Set<DocExe>();

    IQueryable<IDocFolderItem> IDataContext.DocFolderItems => Set<DocFolderItem>();

    IQueryable<IDocRc> IDataContext.DocRcs => Set<DocRc>();

    IQueryable<IDocRcReadView> IDataContext.DocRcReadViews => Set<DocRcReadView>();

    IQueryable<IDocSign> IDataContext.DocSigns => Set<DocSign>();

    IQueryable<IDocTemplates> IDataContext.DocTemplates => Set<DocTemplates>();

    IQueryable<IDocWho> IDataContext.DocWhos => Set<DocWho>();

    IQueryable<IDocgroupCl> IDataContext.DocgroupCls => Set<DocgroupCl>();

    IQueryable<IDocgroupClAddition> IDataContext.DocgroupClAdditions => Set<DocgroupClAddition>();

    IQueryable<IDosAcl> IDataContext.DosAcls => Set<DosAcl>();

    IQueryable<IDosDoc> IDataContext.DosDocs => Set<DosDoc>();

    IQueryable<IDosFolderItem> IDataContext.DosFolderItems => Set<DosFolderItem>();

    IQueryable<IDosJournal> IDataContext.DosJournals => Set<DosJournal>();

    IQueryable<IDosNumcreation> IDataContext.DosNumcreations => Set<DosNumcreation>();

    IQueryable<IDosPrj> IDataContext.DosPrjs => Set<DosPrj>();

    IQueryable<IDosStatusCl> IDataContext.DosStatusCls => Set<DosStatusCl>();

    IQueryable<IDossier> IDataContext.Dossiers => Set<Dossier>();

    IQueryable<IDossierReadView> IDataContext.DossierReadViews => Set<DossierReadView>();

    IQueryable<IEvntFeed> IDataContext.EvntFeeds => Set<EvntFeed>();

    IQueryable<IEvntObserved> IDataContext.EvntObserveds => Set<EvntObserved>();

    IQueryable<IExtProt> IDataContext.ExtProts => Set<ExtProt>();

    IQueryable<IFileCategoryCl> IDataContext.FileCategoryCls => Set<FileCategoryCl>();

    IQueryable<IFileContents> IDataContext.FileContents => Set<FileContents>();

    /// <summary>
    /// A Folder appears once in this set whichever Cabinet lists it in Folders. The Cabinet
    /// navigation on Folder is the other end of that InverseProperty pair.
    /// </summary>
    IQueryable<IFolder> IDataContext.Folders => Set<Folder>();

    IQueryable<IFormatCl> IDataContext.FormatCls => Set<FormatCl>();

    IQueryable<IForward> IDataContext.Forwards => Set<Forward>();

    IQueryable<IInventory> IDataContext.Inventories => Set<Inventory>();

    IQueryable<IJournal> IDataContext.Journals => Set<Journal>();

    IQueryable<ILibFilelink> IDataContext.LibFilelinks => Set<LibFilelink>();

    IQueryable<ILibLibrary> IDataContext.LibLibraries => Set<LibLibrary>();

    IQueryable<ILibParam> IDataContext.LibParams => Set<LibParam>();

    IQueryable<ILinkCl> IDataContext.LinkCls => Set<LinkCl>();

    IQueryable<IMedoParticipant> IDataContext.MedoParticipants => Set<MedoParticipant>();

    IQueryable<INtfyIndSubscription> IDataContext.NtfyIndSubscriptions => Set<NtfyIndSubscription>();

    IQueryable<INumcreation> IDataContext.Numcreations => Set<Numcreation>();

    IQueryable<INumerator> IDataContext.Numerators => Set<Numerator>();

    /// <summary>
    /// Contact.IsnOrganiz values match keys in this set. Starting from here, the contacts of one
    /// OrganizCl are the Contacts rows that carry its key in IsnOrganiz.
    /// </summary>
    IQueryable<IOrganizCl> IDataContext.OrganizCls => Set<OrganizCl>();

    IQueryable<IPrjDefaultValue> IDataContext.PrjDefaultValues => Set<PrjDefaultValue>();

    IQueryable<IPrjEndorseTask> IDataContext.PrjEndorseTasks => Set<PrjEndorseTask>();

    IQueryable<IPrjExec> IDataContext.PrjExecs => Set<PrjExec>();

    IQueryable<IPrjFolderItem> IDataContext.PrjFolderItems => Set<PrjFolderItem>();

    IQueryable<IPrjForum> IDataContext.PrjForums => Set<PrjForum>();

    IQueryable<IPrjNumcreation> IDataContext.PrjNumcreations => Set<PrjNumcreation>();

    IQueryable<IPrjPrepTask> IDataContext.PrjPrepTasks => Set<PrjPrepTask>();

    IQueryable<IPrjRc> IDataContext.PrjRcs => Set<PrjRc>();

    IQueryable<IPrjRcReadView> IDataContext.PrjRcReadViews => Set<PrjRcReadView>();

    IQueryable<IPrjRefRubric> IDataContext.PrjRefRubrics => Set<PrjRefRubric>();

    IQueryable<IPrjRefSend> IDataContext.PrjRefSends => Set<PrjRefSend>();

    IQueryable<IPrjReturn> IDataContext.PrjReturns => Set<PrjReturn>();

    IQueryable<IPrjSignTask> IDataContext.PrjSignTasks => Set<PrjSignTask>();

    IQueryable<IPrjVisaSign> IDataContext.PrjVisaSigns => Set<PrjVisaSign>();

    IQueryable<IProcessTask> IDataContext.ProcessTasks => Set<ProcessTask>();

    IQueryable<IProcessTaskCompetitor> IDataContext.ProcessTaskCompetitors => Set<ProcessTaskCompetitor>();

    IQueryable<IProcessTaskStatusCl> IDataContext.ProcessTaskStatusCls => Set<ProcessTaskStatusCl>();

    IQueryable<IProt> IDataContext.Prots => Set<Prot>();

    IQueryable<IRefCorresp> IDataContext.RefCorresps => Set<RefCorresp>();

    IQueryable<IRefFile> IDataContext.RefFiles => Set<RefFile>();

    IQueryable<IRefFileAccess> IDataContext.RefFileAccesses => Set<RefFileAccess>();

    IQueryable<IRefFileEds> IDataContext.RefFileEds => Set<RefFileEds>();

    IQueryable<IRefFileListBufMessageReadView> IDataContext.RefFileListBufMessageReadViews => Set<RefFileListBufMessageReadView>();

    IQueryable<IRefFileListResolutionReadView> IDataContext.RefFileListResolutionReadViews => Set<RefFileListResolutionReadView>();

    IQueryable<IRefFileListTempRcReadView> IDataContext.RefFileListTempRcReadViews => Set<RefFileListTempRcReadView>();

    IQueryable<IRefFilePrjReadView> IDataContext.RefFilePrjReadViews => Set<RefFilePrjReadView>();

    IQueryable<IRefFileReadView> IDataContext.RefFileReadViews => Set<RefFileReadView>();

    IQueryable<IRefLetter> IDataContext.RefLetters => Set<RefLetter>();

    IQueryable<IRefLink> IDataContext.RefLinks => Set<RefLink>();

    IQueryable<IRefLinkOwner> IDataContext.RefLinkOwners => Set<RefLinkOwner>();

    IQueryable<IRefRubric> IDataContext.RefRubrics => Set<RefRubric>();

    IQueryable<IRefSend> IDataContext.RefSends => Set<RefSend>();

    IQueryable<IRefSoisp> IDataContext.RefSoisps => Set<RefSoisp>();

    IQueryable<IRefUfolder> IDataContext.RefUfolders => Set<RefUfolder>();

    IQueryable<IRefVisa> IDataContext.RefVisas => Set<RefVisa>();

    IQueryable<IRegionCl> IDataContext.RegionCls => Set<RegionCl>();

    IQueryable<IReportClaim> IDataContext.ReportClaims => Set<ReportClaim>();

    IQueryable<IReportResult> IDataContext.ReportResults => Set<ReportResult>();

    IQueryable<IResolution> IDataContext.Resolutions => Set<Resolution>();

    IQueryable<IResolutionReadShortView> IDataContext.ResolutionReadShortViews => Set<ResolutionReadShortView>();

    IQueryable<IRubricCl> IDataContext.RubricCls => Set<RubricCl>();

    IQueryable<ISendPackage> IDataContext.SendPackages => Set<SendPackage>();

    IQueryable<ISevReport> IDataContext.SevReports => Set<SevReport>();

    IQueryable<ISevRule> IDataContext.SevRules => Set<SevRule>();

    IQueryable<ISgroup> IDataContext.Sgroups => Set<Sgroup>();

    IQueryable<ISrchRequest> IDataContext.SrchRequests => Set<SrchRequest>();

    IQueryable<ISstuDecisionHistory> IDataContext.SstuDecisionHistories => Set<SstuDecisionHistory>();

    IQueryable<ITolk> IDataContext.Tolks => Set<Tolk>();

    IQueryable<IUfolder> IDataContext.Ufolders => Set<Ufolder>();

    IQueryable<IUfolderAccess> IDataContext.UfolderAccesses => Set<UfolderAccess>();

    IQueryable<IUserAuthExternalId> IDataContext.UserAuthExternalIds => Set<UserAuthExternalId>();

    IQueryable<IUserCabinet> IDataContext.UserCabinets => Set<UserCabinet>();

    IQueryable<IUserCard> IDataContext.UserCards => Set<UserCard>();

    IQueryable<IUserCardDocgroup> IDataContext.UserCardDocgroups => Set<UserCardDocgroup>();

    IQueryable<IUserCl> IDataContext.UserCls => Set<UserCl>();

    IQueryable<IUserDep> IDataContext.UserDeps => Set<UserDep>();

    IQueryable<IUserDocgroupAccess> IDataContext.UserDocgroupAccesses => Set<UserDocgroupAccess>();

    IQueryable<IUserFilesecur> IDataContext.UserFilesecurs => Set<UserFilesecur>();

    IQueryable<IUserLists> IDataContext.UserLists => Set<UserLists>();

    IQueryable<IUserOrganiz> IDataContext.UserOrganizs => Set<UserOrganiz>();

    IQueryable<IUserParms> IDataContext.UserParms => Set<UserParms>();

    IQueryable<IUserRightDocgroup> IDataContext.UserRightDocgroups => Set<UserRightDocgroup>();

    IQueryable<IUserSecur> IDataContext.UserSecurs => Set<UserSecur>();

    IQueryable<IUserTech> IDataContext.UserTeches => Set<UserTech>();

    IQueryable<IWapiSession> IDataContext.WapiSessions => Set<WapiSession>();

    /// <summary>
    /// This is the last queryable root. WapiSessionStore also has the last factory method,
    /// CreateWapiSessionStore, so existing rows are read here and new objects are built there.
    /// </summary>
    IQueryable<IWapiSessionStore> IDataContext.WapiSessionStores => Set<WapiSessionStore>();
    /// <summary>
    /// Create receives the interface type rather than the class, so the choice of concrete class is
    /// made inside Create. The cast that follows throws InvalidCastException if the returned object
    /// does not implement IAddress, and turns a null result into a null IAddress. Every factory
    /// below has this same shape and differs only in the interface it names.
    /// </summary>
    IAddress IDataContext.CreateAddress() => (IAddress)Create(typeof(IAddress));

    /// <summary>
    /// ArPrjValue has both this factory and the ArPrjValues query root above: new objects come from
    /// here, while stored rows are read through the root.
    /// </summary>
    IArPrjValue IDataContext.CreateArPrjValue() => (IArPrjValue)Create(typeof(IArPrjValue));

    IArRcValue IDataContext.CreateArRcValue() => (IArRcValue)Create(typeof(IArRcValue));

    IArRubricValue IDataContext.CreateArRubricValue() => (IArRubricValue)Create(typeof(IArRubricValue));

    /// <summary>
    /// A Contact from this factory has its own IsnContact key. It can be tied to an OrganizCl row
    /// by setting IsnOrganiz or the OrganizCl navigation, which accepts only the OrganizCl class.
    /// </summary>
    IContact IDataContext.CreateContact() => (IContact)Create(typeof(IContact));

    /// <summary>
    /// A CustomStorage built here is identified by ValueId and Ordernum together, so both need
    /// values before the row can be stored. Two objects with the same pair collide as duplicate
    /// keys.
    /// </summary>
    ICustomStorage IDataContext.CreateCustomStorage() => (ICustomStorage)Create(typeof(ICustomStorage));

    IDocExe IDataContext.CreateDocExe() => (IDocExe)Create(typeof(IDocExe));

    IDocFolderItem IDataContext.CreateDocFolderItem() => (IDocFolderItem)Create(typeof(IDocFolderItem));

    IDocRc IDataContext.CreateDocRc() => (IDocRc)Create(typeof(IDocRc));

    IDocSign IDataContext.CreateDocSign() => (IDocSign)Create(typeof(IDocSign));

    IDocWho IDataContext.CreateDocWho() => (IDocWho)Create(typeof(IDocWho));

    IDosAcl IDataContext.CreateDosAcl() => (IDosAcl)Create(typeof(IDosAcl));

    IDosDoc IDataContext.CreateDosDoc() => (IDosDoc)Create(typeof(IDosDoc));

    IDosFolderItem IDataContext.CreateDosFolderItem() => (IDosFolderItem)Create(typeof(IDosFolderItem));

    IDosJournal IDataContext.CreateDosJournal() => (IDosJournal)Create(typeof(IDosJournal));

    IDosPrj IDataContext.CreateDosPrj() => (IDosPrj)Create(typeof(IDosPrj));

    /// <summary>
    /// IDosRubric is one of several types that have a factory but no queryable property above,
    /// along with IAddress, IEvntQueueItem, IProlongation, IProtInfo, IProtWrite, IRefAccessCard
    /// and ITempRc. Their classes still appear in EntityTypes.
    /// </summary>
    IDosRubric IDataContext.CreateDosRubric() => (IDosRubric)Create(typeof(IDosRubric));

    IDossier IDataContext.CreateDossier() => (IDossier)Create(typeof(IDossier));

    IEvntQueueItem IDataContext.CreateEvntQueueItem() => (IEvntQueueItem)Create(typeof(IEvntQueueItem));

    IExtProt IDataContext.CreateExtProt() => (IExtProt)Create(typeof(IExtProt));

    /// <summary>
    /// Adding the result to ICabinet.Folders goes through CollectionAdapter.Add, which casts it to
    /// Folder and puts it in that cabinet's Folders list.
    /// </summary>
    IFolder IDataContext.CreateFolder() => (IFolder)Create(typeof(IFolder));

    IForward IDataContext.CreateForward() => (IForward)Create(typeof(IForward));

    IJournal IDataContext.CreateJournal() => (IJournal)Create(typeof(IJournal));

    INtfyIndSubscription IDataContext.CreateNtfyIndSubscription() => (INtfyIndSubscription)Create(typeof(INtfyIndSubscription));

    IPrjExec IDataContext.CreatePrjExec() => (IPrjExec)Create(typeof(IPrjExec));

    IPrjFolderItem IDataContext.CreatePrjFolderItem() => (IPrjFolderItem)Create(typeof(IPrjFolderItem));

    IPrjRc IDataContext.CreatePrjRc() => (IPrjRc)Create(typeof(IPrjRc));

    IPrjReturn IDataContext.CreatePrjReturn() => (IPrjReturn)Create(typeof(IPrjReturn));

    IPrjVisaSign IDataContext.CreatePrjVisaSign() => (IPrjVisaSign)Create(typeof(IPrjVisaSign));

    IProlongation IDataContext.CreateProlongation() => (IProlongation)Create(typeof(IProlongation));

    IProtInfo IDataContext.CreateProtInfo() => (IProtInfo)Create(typeof(IProtInfo));

    IProtWrite IDataContext.CreateProtWrite() => (IProtWrite)Create(typeof(IProtWrite));

    IRefAccessCard IDataContext.CreateRefAccessCard() => (IRefAccessCard)Create(typeof(IRefAccessCard));

    IRefCorresp IDataContext.CreateRefCorresp() => (IRefCorresp)Create(typeof(IRefCorresp));

    IRefFile IDataContext.CreateRefFile() => (IRefFile)Create(typeof(IRefFile));

    IRefFileAccess IDataContext.CreateRefFileAccess() => (IRefFileAccess)Create(typeof(IRefFileAccess));

    IRefFileEds IDataContext.CreateRefFileEds() => (IRefFileEds)Create(typeof(IRefFileEds));

    IRefLetter IDataContext.CreateRefLetter() => (IRefLetter)Create(typeof(IRefLetter));

    IRefLink IDataContext.CreateRefLink() => (IRefLink)Create(typeof(IRefLink));

    IRefLinkOwner IDataContext.CreateRefLinkOwner() => (IRefLinkOwner)Create(typeof(IRefLinkOwner));

    IRefRubric IDataContext.CreateRefRubric() => (IRefRubric)Create(typeof(IRefRubric));

    IRefSend IDataContext.CreateRefSend() => (IRefSend)Create(typeof(IRefSend));

    IRefSoisp IDataContext.CreateRefSoisp() => (IRefSoisp)Create(typeof(IRefSoisp));

    IRefVisa IDataContext.CreateRefVisa() => (IRefVisa)Create(typeof(IRefVisa));

    /// <summary>
    /// Stored rows of this type are read through the SstuDecisionHistories root above, while new
    /// objects come from this factory.
    /// </summary>
    ISstuDecisionHistory IDataContext.CreateSstuDecisionHistory() => (ISstuDecisionHistory)Create(typeof(ISstuDecisionHistory));

    ITempRc IDataContext.CreateTempRc() => (ITempRc)Create(typeof(ITempRc));

    ITolk IDataContext.CreateTolk() => (ITolk)Create(typeof(ITolk));

    IUserCardDocgroup IDataContext.CreateUserCardDocgroup() => (IUserCardDocgroup)Create(typeof(IUserCardDocgroup));

    IUserLists IDataContext.CreateUserLists() => (IUserLists)Create(typeof(IUserLists));

    IUserParms IDataContext.CreateUserParms() => (IUserParms)Create(typeof(IUserParms));

    IUserTech IDataContext.CreateUserTech() => (IUserTech)Create(typeof(IUserTech));

    /// <summary>
    /// This is the final factory. Like the rest, its result type is the interface, so callers never
    /// need to name the internal WapiSessionStore class.
    /// </summary>
    IWapiSessionStore IDataContext.CreateWapiSessionStore() => (IWapiSessionStore)Create(typeof(IWapiSessionStore));

    /// <summary>
    /// Lists every concrete entity class once, ordered by name. It includes classes that have
    /// neither a queryable property nor a factory method above, such as BufReceiptCount,
    /// CitizenStatus and ClassifTagView. Each entry is a typeof expression, so the array holds Type
    /// objects and creates no entity instances; it is filled once, when DataContext's static fields
    /// are initialized. Licensing.License is written with its namespace prefix.
    /// </summary>
    private static readonly Type[] EntityTypes =
    [
        typeof(Acquaintance),
        typeof(AddrCategoryCl),
        typeof(Address),
        typeof(AddressVidCl),
        typeof(AppHost),
        typeof(ArCategory),
        typeof(ArCitizenValue),
        typeof(ArCls),
        typeof(ArClsControl),
        typeof(ArClsField),
        typeof(ArDescript),
        typeof(ArDocgroup),
        typeof(ArOrganizValue),
        typeof(ArPrjValue),
        typeof(ArRcValue),
        typeof(ArRubricValue),
        typeof(ArValueList),
        typeof(AutonumCtrl),
        typeof(BankRecvisit),
        typeof(BrirariaJob),
        typeof(BrirariaObject),
        typeof(BufChannel),
        typeof(BufFolder),
        typeof(BufMessage),
        typeof(BufMessageFields),
        typeof(BufReceiptCount),
        typeof(BufRule),
        typeof(BufUserFolder),
        typeof(CaCategory),
        typeof(Cabinet),
        typeof(CalendarCl),
        typeof(CbPrintInfo),
        typeof(Citizen),
        typeof(CitizenEmail),
        typeof(CitizenStatus),
        typeof(CitstatusCl),
        typeof(ClassifItemTag),
        typeof(ClassifTagCl),
        typeof(ClassifTagView),
        typeof(Contact),
        typeof(CustomStorage),
        typeof(DeliveryCl),
        typeof(DeloBlob),
        typeof(DeloBlobContents),
        typeof(DeloOwner),
        typeof(DepReestrType),
        typeof(DepReplace),
        typeof(Department),
        typeof(DepartmentRepl),
        typeof(DgFileCategory),
        typeof(DgFileConstraint),
        typeof(DocDefaultValue),
        typeof(DocDeleted),
        typeof(DocExe),
        typeof(DocFolderItem),
        typeof(DocRc),
        typeof(DocRcReadView),
        typeof(DocSign),
        typeof(DocTemplates),
        typeof(DocWho),
        typeof(DocgroupCl),
        typeof(DocgroupClAddition),
        typeof(DocvidCl),
        typeof(DosAcl),
        typeof(DosDoc),
        typeof(DosFolderItem),
        typeof(DosJournal),
        typeof(DosNumcreation),
        typeof(DosPrj),
        typeof(DosRubric),
        typeof(DosStatusCl),
        typeof(Dossier),
        typeof(DossierReadView),
        typeof(DueGroup),
        typeof(EdsCategoryCl),
        typeof(EvntFeed),
        typeof(EvntObserved),
        typeof(EvntQueueItem),
        typeof(EvntSubscription),
        typeof(ExtProt),
        typeof(ExtProtOperTypes),
        typeof(FileCategoryCl),
        typeof(FileContents),
        typeof(FileTypeCl),
        typeof(Folder),
        typeof(FormatCl),
        typeof(Forward),
        typeof(Inventory),
        typeof(Journal),
        typeof(LibFilelink),
        typeof(LibLibrary),
        typeof(LibParam),
        typeof(Licensing.License),
        typeof(LinkCl),
        typeof(ListItems),
        typeof(MedoDispatcherProt),
        typeof(MedoNodeCl),
        typeof(MedoParticipant),
        typeof(MigSrc),
        typeof(MipaDigest),
        typeof(NomenklCl),
        typeof(NotifyCl),
        typeof(NtfyEvent),
        typeof(NtfyIndSubscription),
        typeof(NtfyMsgText),
        typeof(NtfyOperation),
        typeof(NtfyPeriodicity),
        typeof(NtfySubscription),
        typeof(NtfyUserEmail),
        typeof(Numcreation),
        typeof(Numerator),
        typeof(ObjTemplate),
        typeof(OrgTypeCl),
        typeof(OrganizCl),
        typeof(PackItems),
        typeof(PassStopList),
        typeof(PrjDefaultValue),
        typeof(PrjEndorseTask),
        typeof(PrjExec),
        typeof(PrjFolderItem),
        typeof(PrjForum),
        typeof(PrjNumcreation),
        typeof(PrjPrepTask),
        typeof(PrjRc),
        typeof(PrjRcDossier),
        typeof(PrjRcReadView),
        typeof(PrjRefRubric),
        typeof(PrjRefSend),
        typeof(PrjReturn),
        typeof(PrjSignTask),
        typeof(PrjStageCl),
        typeof(PrjVisaSign),
        typeof(ProcessTask),
        typeof(ProcessTaskCompetitor),
        typeof(ProcessTaskStatusCl),
        typeof(Prolongation),
        typeof(ProlongationReasonCl),
        typeof(Prot),
        typeof(ProtFileSscan),
        typeof(ProtInfo),
        typeof(ProtName),
        typeof(ProtStreamScan),
        typeof(ProtWrite),
        typeof(RdsExport),
        typeof(ReestrNew),
        typeof(ReestrtypeCl),
        typeof(RefAccessCard),
        typeof(RefCorresp),
        typeof(RefFile),
        typeof(RefFileAccess),
        typeof(RefFileEds),
        typeof(RefFileListBufMessageReadView),
        typeof(RefFileListResolutionReadView),
        typeof(RefFileListTempRcReadView),
        typeof(RefFilePrjReadView),
        typeof(RefFileReadView),
        typeof(RefLetter),
        typeof(RefLink),
        typeof(RefLinkOwner),
        typeof(RefRubric),
        typeof(RefSend),
        typeof(RefSoisp),
        typeof(RefUfolder),
        typeof(RefVisa),
        typeof(RegionCl),
        typeof(Reminder),
        typeof(RepeatRes),
        typeof(RepeatResult),
        typeof(Reply),
        typeof(ReportClaim),
        typeof(ReportResult),
        typeof(Resolution),
        typeof(ResolutionCard),
        typeof(ResolutionCategoryCl),
        typeof(ResolutionPrjCopy),
        typeof(ResolutionReadShortView),
        typeof(ResprjPriorityCl),
        typeof(ResprjStatusCl),
        typeof(RubricCl),
        typeof(SecurityCl),
        typeof(SendPackage),
        typeof(SevAssociation),
        typeof(SevChannel),
        typeof(SevCollision),
        typeof(SevParticipant),
        typeof(SevParticipantRule),
        typeof(SevReport),
        typeof(SevReportEvent),
        typeof(SevRule),
        typeof(SevSubscribe),
        typeof(SevSyncReport),
        typeof(Sgroup),
        typeof(ShablonDetail),
        typeof(SharedDocExecFirstView),
        typeof(SharedDocSignFirstView),
        typeof(SignKindCl),
        typeof(SrchCategory),
        typeof(SrchCor1FirstView),
        typeof(SrchGroup),
        typeof(SrchGroupItem),
        typeof(SrchReqDesc),
        typeof(SrchRequest),
        typeof(SrchView),
        typeof(SrchViewDesc),
        typeof(SstuDecisionHistory),
        typeof(StatusExecCl),
        typeof(StatusReplyCl),
        typeof(Sttext),
        typeof(SttextControl),
        typeof(SttextList),
        typeof(SupportInfo),
        typeof(TempRc),
        typeof(Tolk),
        typeof(Ufolder),
        typeof(UfolderAccess),
        typeof(UserAudit),
        typeof(UserAuthExternalId),
        typeof(UserCabinet),
        typeof(UserCard),
        typeof(UserCardDocgroup),
        typeof(UserCertProfile),
        typeof(UserCertificate),
        typeof(UserCl),
        typeof(UserDep),
        typeof(UserDocgroupAccess),
        typeof(UserEditOrgType),
        typeof(UserFilesecur),
        typeof(UserHistory),
        typeof(UserLists),
        typeof(UserOrganiz),
        typeof(UserParms),
        typeof(UserRequest),
        typeof(UserRightDocgroup),
        typeof(UserSecur),
        typeof(UserSrchGroup),
        typeof(UserTech),
        typeof(UserView),
        typeof(VisaTypeCl),
        typeof(WapiSession),
        typeof(WapiSessionStore),
    ];
}
