using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Model;

public partial class DataContext
{
    IQueryable<IUserCl> IDataContext.UserCls => Set<UserCl>();

    IQueryable<IUserCard> IDataContext.UserCards => Set<UserCard>();

    IQueryable<IRefFile> IDataContext.RefFiles => Set<RefFile>();

    IQueryable<IResolution> IDataContext.Resolutions => Set<Resolution>();

    IQueryable<IPrjRc> IDataContext.PrjRcs => Set<PrjRc>();

    IQueryable<IDepartment> IDataContext.Departments => Set<Department>();

    IQueryable<IArDescript> IDataContext.ArDescripts => Set<ArDescript>();

    IQueryable<IUserParms> IDataContext.UserParms => Set<UserParms>();

    IQueryable<IBrirariaObject> IDataContext.BrirariaObjects => Set<BrirariaObject>();

    IQueryable<IDocgroupCl> IDataContext.DocgroupCls => Set<DocgroupCl>();

    IQueryable<IDgFileConstraint> IDataContext.DgFileConstraints => Set<DgFileConstraint>();

    IQueryable<IArDocgroup> IDataContext.ArDocgroups => Set<ArDocgroup>();

    IQueryable<IFileCategoryCl> IDataContext.FileCategoryCls => Set<FileCategoryCl>();

    IQueryable<ILibLibrary> IDataContext.LibLibraries => Set<LibLibrary>();

    IQueryable<IRegionCl> IDataContext.RegionCls => Set<RegionCl>();

    IQueryable<IRubricCl> IDataContext.RubricCls => Set<RubricCl>();

    IQueryable<IUserSecur> IDataContext.UserSecurs => Set<UserSecur>();

    IQueryable<IUserFilesecur> IDataContext.UserFilesecurs => Set<UserFilesecur>();

    IQueryable<IUserCabinet> IDataContext.UserCabinets => Set<UserCabinet>();

    IQueryable<IUserDocgroupAccess> IDataContext.UserDocgroupAccesses => Set<UserDocgroupAccess>();

    IQueryable<IUserDep> IDataContext.UserDeps => Set<UserDep>();

    IQueryable<IUserTech> IDataContext.UserTeches => Set<UserTech>();

    IQueryable<IUserOrganiz> IDataContext.UserOrganizs => Set<UserOrganiz>();

    IQueryable<IUserRightDocgroup> IDataContext.UserRightDocgroups => Set<UserRightDocgroup>();

    IQueryable<ICustomStorage> IDataContext.CustomStorages => Set<CustomStorage>();

    IQueryable<IDgFileCategory> IDataContext.DgFileCategory => Set<DgFileCategory>();

    IQueryable<IEvntFeed> IDataContext.EvntFeeds => Set<EvntFeed>();

    IQueryable<IArValueList> IDataContext.ArValueLists => Set<ArValueList>();

    IQueryable<ICalendarCl> IDataContext.CalendarCls => Set<CalendarCl>();

    IQueryable<IContact> IDataContext.Contacts => Set<Contact>();

    IQueryable<IPrjDefaultValue> IDataContext.PrjDefaultValues => Set<PrjDefaultValue>();

    IQueryable<IDocDefaultValue> IDataContext.DocDefaultValues => Set<DocDefaultValue>();

    IQueryable<IOrganizCl> IDataContext.OrganizCls => Set<OrganizCl>();

    IQueryable<IDocRc> IDataContext.DocRcs => Set<DocRc>();

    IQueryable<IBufFolder> IDataContext.BufFolders => Set<BufFolder>();

    IQueryable<IBufMessage> IDataContext.BufMessages => Set<BufMessage>();

    IQueryable<IBufUserFolder> IDataContext.BufUserFolders => Set<BufUserFolder>();

    IQueryable<IDossier> IDataContext.Dossiers => Set<Dossier>();

    IQueryable<IPrjExec> IDataContext.PrjExecs => Set<PrjExec>();

    IQueryable<IPrjRefRubric> IDataContext.PrjRefRubrics => Set<PrjRefRubric>();

    IQueryable<IPrjRefSend> IDataContext.PrjRefSends => Set<PrjRefSend>();

    IQueryable<IPrjVisaSign> IDataContext.PrjVisaSigns => Set<PrjVisaSign>();

    IQueryable<IRefLink> IDataContext.RefLinks => Set<RefLink>();

    IQueryable<IResolutionReadShortView> IDataContext.ResolutionReadShortViews => Set<ResolutionReadShortView>();

    IQueryable<IDocRcReadView> IDataContext.DocRcReadViews => Set<DocRcReadView>();

    IQueryable<IPrjRcReadView> IDataContext.PrjRcReadViews => Set<PrjRcReadView>();

    IQueryable<IRefFilePrjReadView> IDataContext.RefFilePrjReadViews => Set<RefFilePrjReadView>();

    IQueryable<IRefFileListTempRcReadView> IDataContext.RefFileListTempRcReadViews => Set<RefFileListTempRcReadView>();

    IQueryable<IRefFileListResolutionReadView> IDataContext.RefFileListResolutionReadViews => Set<RefFileListResolutionReadView>();

    IQueryable<IRefFileListBufMessageReadView> IDataContext.RefFileListBufMessageReadViews => Set<RefFileListBufMessageReadView>();

    IQueryable<IDossierReadView> IDataContext.DossierReadViews => Set<DossierReadView>();

    IQueryable<IProt> IDataContext.Prots => Set<Prot>();

    IQueryable<IUfolder> IDataContext.Ufolders => Set<Ufolder>();

    IQueryable<IUfolderAccess> IDataContext.UfolderAccesses => Set<UfolderAccess>();

    IQueryable<IUserLists> IDataContext.UserLists => Set<UserLists>();

    IQueryable<ILibParam> IDataContext.LibParams => Set<LibParam>();
    IUserParms IDataContext.CreateUserParms() => new UserParms();

    ICustomStorage IDataContext.CreateCustomStorage() => new CustomStorage();

    IProtWrite IDataContext.CreateProtWrite() => new ProtWrite();

    IEvntQueueItem IDataContext.CreateEvntQueueItem() => new EvntQueueItem();

    private static readonly Type[] EntityTypes =
    [
        typeof(UserCl),
        typeof(UserCard),
        typeof(RefFile),
        typeof(Resolution),
        typeof(PrjRc),
        typeof(LibFilelink),
        typeof(DocDeleted),
        typeof(Department),
        typeof(RefFileAccess),
        typeof(ArDescript),
        typeof(UserParms),
        typeof(BrirariaObject),
        typeof(DocgroupCl),
        typeof(DgFileConstraint),
        typeof(ArDocgroup),
        typeof(FileCategoryCl),
        typeof(LibLibrary),
        typeof(RegionCl),
        typeof(RubricCl),
        typeof(UserSecur),
        typeof(UserFilesecur),
        typeof(UserCabinet),
        typeof(UserDocgroupAccess),
        typeof(UserDep),
        typeof(UserTech),
        typeof(UserOrganiz),
        typeof(UserRightDocgroup),
        typeof(UserCardDocgroup),
        typeof(CustomStorage),
        typeof(ResolutionCategoryCl),
        typeof(ResprjPriorityCl),
        typeof(ResprjStatusCl),
        typeof(SecurityCl),
        typeof(SevChannel),
        typeof(SevCollision),
        typeof(SevParticipant),
        typeof(SevSyncReport),
        typeof(SevParticipantRule),
        typeof(SevRule),
        typeof(SignKindCl),
        typeof(StatusExecCl),
        typeof(StatusReplyCl),
        typeof(VisaTypeCl),
        typeof(DgFileCategory),
        typeof(PrjStageCl),
        typeof(ProtName),
        typeof(MedoNodeCl),
        typeof(CbPrintInfo),
        typeof(ReestrNew),
        typeof(SendPackage),
        typeof(PackItems),
        typeof(ProlongationReasonCl),
        typeof(MedoParticipant),
        typeof(BufReceiptCount),
        typeof(Numcreation),
        typeof(PrjNumcreation),
        typeof(DosStatusCl),
        typeof(DosNumcreation),
        typeof(SrchCor1FirstView),
        typeof(SharedDocExecFirstView),
        typeof(SharedDocSignFirstView),
        typeof(UserAudit),
        typeof(UserAuthExternalId),
        typeof(UserCertProfile),
        typeof(UserCertificate),
        typeof(UserEditOrgType),
        typeof(UserHistory),
        typeof(UserRequest),
        typeof(UserView),
        typeof(SttextControl),
        typeof(UserSrchGroup),
        typeof(SttextList),
        typeof(Sttext),
        typeof(BrirariaJob),
        typeof(EvntFeed),
        typeof(MigSrc),
        typeof(MipaDigest),
        typeof(ClassifTagView),
        typeof(ClassifItemTag),
        typeof(ClassifTagCl),
        typeof(ReportClaim),
        typeof(ReportResult),
        typeof(SrchRequest),
        typeof(SrchReqDesc),
        typeof(SrchGroup),
        typeof(SrchGroupItem),
        typeof(MedoDispatcherProt),
        typeof(SrchView),
        typeof(SrchViewDesc),
        typeof(ObjTemplate),
        typeof(ProtStreamScan),
        typeof(ProtFileSscan),
        typeof(Address),
        typeof(AddrCategoryCl),
        typeof(ArCategory),
        typeof(ArCitizenValue),
        typeof(ArCls),
        typeof(ArClsControl),
        typeof(ArClsField),
        typeof(ArOrganizValue),
        typeof(ArRubricValue),
        typeof(ArValueList),
        typeof(Cabinet),
        typeof(Folder),
        typeof(CaCategory),
        typeof(CalendarCl),
        typeof(Citizen),
        typeof(CitizenEmail),
        typeof(CitizenStatus),
        typeof(CitstatusCl),
        typeof(Contact),
        typeof(DeliveryCl),
        typeof(DeloOwner),
        typeof(DepReestrType),
        typeof(DepReplace),
        typeof(PrjDefaultValue),
        typeof(DocDefaultValue),
        typeof(DocTemplates),
        typeof(DocvidCl),
        typeof(EdsCategoryCl),
        typeof(FileTypeCl),
        typeof(AddressVidCl),
        typeof(FormatCl),
        typeof(LinkCl),
        typeof(NomenklCl),
        typeof(NotifyCl),
        typeof(OrgTypeCl),
        typeof(OrganizCl),
        typeof(BankRecvisit),
        typeof(ReestrtypeCl),
        typeof(WapiSession),
        typeof(ArRcValue),
        typeof(ArPrjValue),
        typeof(DocRc),
        typeof(RefRubric),
        typeof(ProtWrite),
        typeof(Address),
        typeof(BufChannel),
        typeof(BufFolder),
        typeof(BufMessage),
        typeof(BufMessageFields),
        typeof(BufUserFolder),
        typeof(BufRule),
        typeof(RepeatResult),
        typeof(Dossier),
        typeof(DosAcl),
        typeof(DosDoc),
        typeof(DosJournal),
        typeof(DosPrj),
        typeof(DosRubric),
        typeof(DosFolderItem),
        typeof(ExtProt),
        typeof(ExtProtOperTypes),
        typeof(PrjExec),
        typeof(PrjFolderItem),
        typeof(PrjForum),
        typeof(PrjRefRubric),
        typeof(PrjRefSend),
        typeof(PrjReturn),
        typeof(PrjVisaSign),
        typeof(PrjRcDossier),
        typeof(RefLink),
        typeof(PrjPrepTask),
        typeof(PrjSignTask),
        typeof(PrjEndorseTask),
        typeof(ProcessTask),
        typeof(ProcessTaskCompetitor),
        typeof(RefFileEds),
        typeof(Reply),
        typeof(RefLinkOwner),
        typeof(ResolutionReadShortView),
        typeof(Prolongation),
        typeof(ResolutionCard),
        typeof(ResolutionPrjCopy),
        typeof(RepeatRes),
        typeof(Reminder),
        typeof(DocRcReadView),
        typeof(SevAssociation),
        typeof(SevReport),
        typeof(SevSubscribe),
        typeof(AppHost),
        typeof(TempRc),
        typeof(SupportInfo),
        typeof(PrjRcReadView),
        typeof(RefFilePrjReadView),
        typeof(RefFileListTempRcReadView),
        typeof(RefFileListResolutionReadView),
        typeof(RefFileListBufMessageReadView),
        typeof(DossierReadView),
        typeof(RefSend),
        typeof(DocExe),
        typeof(DocSign),
        typeof(DocWho),
        typeof(Inventory),
        typeof(NtfyPeriodicity),
        typeof(NtfyOperation),
        typeof(NtfyMsgText),
        typeof(NtfyEvent),
        typeof(NtfySubscription),
        typeof(NtfyIndSubscription),
        typeof(NtfyUserEmail),
        typeof(Prot),
        typeof(ProtInfo),
        typeof(Ufolder),
        typeof(UfolderAccess),
        typeof(RefUfolder),
        typeof(UserLists),
        typeof(ListItems),
        typeof(LibParam),
        typeof(EvntSubscription),
        typeof(EvntQueueItem),
    ];
}
