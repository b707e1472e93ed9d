using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.Model;

/// <summary>
/// The module's view of the database: a query per table and a factory per entity that the code
/// creates.
/// </summary>
public interface IDataContext : IDbContext
{
    IQueryable<IUserCl> UserCls { get; }

    IQueryable<IUserCard> UserCards { get; }

    IQueryable<IRefFile> RefFiles { get; }

    IQueryable<IResolution> Resolutions { get; }

    IQueryable<IPrjRc> PrjRcs { get; }

    IQueryable<IDepartment> Departments { get; }

    IQueryable<IArDescript> ArDescripts { get; }

    IQueryable<IUserParms> UserParms { get; }

    IQueryable<IBrirariaObject> BrirariaObjects { get; }

    IQueryable<IDocgroupCl> DocgroupCls { get; }

    IQueryable<IDgFileConstraint> DgFileConstraints { get; }

    IQueryable<IArDocgroup> ArDocgroups { get; }

    IQueryable<IFileCategoryCl> FileCategoryCls { get; }

    IQueryable<ILibLibrary> LibLibraries { get; }

    IQueryable<IRegionCl> RegionCls { get; }

    IQueryable<IRubricCl> RubricCls { get; }

    IQueryable<IUserSecur> UserSecurs { get; }

    IQueryable<IUserFilesecur> UserFilesecurs { get; }

    IQueryable<IUserCabinet> UserCabinets { get; }

    IQueryable<IUserDocgroupAccess> UserDocgroupAccesses { get; }

    IQueryable<IUserDep> UserDeps { get; }

    IQueryable<IUserTech> UserTeches { get; }

    IQueryable<IUserOrganiz> UserOrganizs { get; }

    IQueryable<IUserRightDocgroup> UserRightDocgroups { get; }

    IQueryable<ICustomStorage> CustomStorages { get; }

    IQueryable<IDgFileCategory> DgFileCategory { get; }

    IQueryable<IEvntFeed> EvntFeeds { get; }

    IQueryable<IArValueList> ArValueLists { get; }

    IQueryable<ICalendarCl> CalendarCls { get; }

    IQueryable<IContact> Contacts { get; }

    IQueryable<IPrjDefaultValue> PrjDefaultValues { get; }

    IQueryable<IDocDefaultValue> DocDefaultValues { get; }

    IQueryable<IOrganizCl> OrganizCls { get; }

    IQueryable<IDocRc> DocRcs { get; }

    IQueryable<IBufFolder> BufFolders { get; }

    IQueryable<IBufMessage> BufMessages { get; }

    IQueryable<IBufUserFolder> BufUserFolders { get; }

    IQueryable<IDossier> Dossiers { get; }

    IQueryable<IPrjExec> PrjExecs { get; }

    IQueryable<IPrjRefRubric> PrjRefRubrics { get; }

    IQueryable<IPrjRefSend> PrjRefSends { get; }

    IQueryable<IPrjVisaSign> PrjVisaSigns { get; }

    IQueryable<IRefLink> RefLinks { get; }

    IQueryable<IResolutionReadShortView> ResolutionReadShortViews { get; }

    IQueryable<IDocRcReadView> DocRcReadViews { get; }

    IQueryable<IPrjRcReadView> PrjRcReadViews { get; }

    IQueryable<IRefFilePrjReadView> RefFilePrjReadViews { get; }

    IQueryable<IRefFileListTempRcReadView> RefFileListTempRcReadViews { get; }

    IQueryable<IRefFileListResolutionReadView> RefFileListResolutionReadViews { get; }

    IQueryable<IRefFileListBufMessageReadView> RefFileListBufMessageReadViews { get; }

    IQueryable<IDossierReadView> DossierReadViews { get; }

    IQueryable<IProt> Prots { get; }

    IQueryable<IUfolder> Ufolders { get; }

    IQueryable<IUfolderAccess> UfolderAccesses { get; }

    IQueryable<IUserLists> UserLists { get; }

    IQueryable<ILibParam> LibParams { get; }
    IUserParms CreateUserParms();

    ICustomStorage CreateCustomStorage();

    IProtWrite CreateProtWrite();

    IEvntQueueItem CreateEvntQueueItem();

    /// <summary>
    /// A new, untracked entity of the class that implements the entity interface.
    /// </summary>
    IKeyedEntity Create(Type entityInterface);
}
