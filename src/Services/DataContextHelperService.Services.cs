using System.Linq.Expressions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Platform.Storage.Services.Overrides;
using Briraria.Delo.Platform.Storage.Services.Security;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using LazyCache;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Department = Briraria.Delo.Platform.Storage.Services.Caching.Model.Department;

namespace Briraria.Delo.Platform.Storage.Services
{
    /// <summary>
    /// The services of the operation: one helper or security service per entity and kind, the
    /// overrides, the caches, and the lookups of departments, docgroups and links.
    /// </summary>
    public partial class DataContextHelperService
    {
        private readonly Dictionary<(object, Type), object> _services = new();

        /// <summary>
        /// The service of the kind T for the entity: made by the factory once per operation.
        /// </summary>
        public async Task<T> GetServiceAsync<T>(object entity, Func<DataContextHelperService, Task<T>> factory)
        {
            var key = (entity, typeof(T));
            if (_services.TryGetValue(key, out var service))
                return (T)service;
            var created = await factory(this);
            _services[key] = created;
            return created;
        }

        public IDocRcSecurityServiceOverride SecurityServiceOverride => ServiceProvider.GetRequiredService<IDocRcSecurityServiceOverride>();

        public IDocRcFunctionsOverride DocRcFunctions => ServiceProvider.GetRequiredService<IDocRcFunctionsOverride>();

        public IPrjRcFunctionsOverride PrjRcFunctions => ServiceProvider.GetRequiredService<IPrjRcFunctionsOverride>();

        public IRefSendFunctionsOverride RefSendFunctions => ServiceProvider.GetRequiredService<IRefSendFunctionsOverride>();

        public ISstuFunctionsOverride SstuFunctions => ServiceProvider.GetRequiredService<ISstuFunctionsOverride>();

        public IResolutionFunctionsOverride ResolutionFunctions => ServiceProvider.GetRequiredService<IResolutionFunctionsOverride>();

        public IPrjVisaFunctionsOverride PrjVisaFunctions => ServiceProvider.GetRequiredService<IPrjVisaFunctionsOverride>();

        public IClassifFunctionsOverride ClassifFunctions => ServiceProvider.GetRequiredService<IClassifFunctionsOverride>();

        public IBpmFunctionsOverride BpmFunctions => ServiceProvider.GetRequiredService<IBpmFunctionsOverride>();

        public SysParmsCachingService SysParmsCachingService => ServiceProvider.GetRequiredService<SysParmsCachingService>();

        public CalendarCachingService CalendarCachingService => ServiceProvider.GetRequiredService<CalendarCachingService>();

        public ArDescriptCachingService ArDescriptCachingService => ServiceProvider.GetRequiredService<ArDescriptCachingService>();

        public DepartmentCachingService DepartmentCachingService => ServiceProvider.GetRequiredService<DepartmentCachingService>();

        public IPosFunctionsOverride PosFunctions => ServiceProvider.GetRequiredService<IPosFunctionsOverride>();

        public RubricCachingService RubricCachingService => ServiceProvider.GetRequiredService<RubricCachingService>();

        public OrganizContactCachingService OrganizContactCachingService => ServiceProvider.GetRequiredService<OrganizContactCachingService>();

        /// <summary>
        /// The contact of an organisation by its key, read through the organisation and contact cache.
        /// </summary>
        public Task<IContact> GetContactAsync(long? isnContact, CancellationToken cancellationToken = default)
            => OrganizContactCachingService.GetContactAsync(isnContact, cancellationToken);

        /// <summary>
        /// The organisation by its code, with its contacts, read through the organisation and contact cache.
        /// </summary>
        public Task<IOrganizCl> GetOrganizAsync(string due, CancellationToken cancellationToken = default)
            => OrganizContactCachingService.GetOrganizAsync(due, cancellationToken);

        /// <summary>
        /// The calendars of the card kinds: every kind works by the one working calendar.
        /// </summary>
        public CalendarCachingService MetadataCachingService => CalendarCachingService;

        /// <summary>
        /// The working calendar by which terms are counted.
        /// </summary>
        public Task<Calendar> GetCalendarAsync(CancellationToken cancellationToken = default)
            => CalendarCachingService.GetCalendarAsync(null, cancellationToken);

        /// <summary>
        /// Whether the user reaches a file of the given secrecy level and access: the user holds
        /// the level, and a restricting access lists the user's department or one of the user's
        /// cards.
        /// </summary>
        public Task<bool> HasFileSecurAccessInnerAsync(long isnObj, long kindObj, long? securlevel, FileAccessMode? accessMode, List<string> accessList, CancellationToken cancellationToken = default)
        {
            if (securlevel != null && !User.UserFileSecurs.Values.Any(p => p.Securlevel == securlevel))
                return Task.FromResult(false);
            if (accessMode == null || accessMode <= FileAccessMode.All)
                return Task.FromResult(true);
            var dues = User.UserCardsByDue.Keys.Append(User.UserCl.DueDep);
            return Task.FromResult(accessList != null && accessList.Intersect(dues).Any());
        }

        public Task<SysParms> GetSysParmsAsync(CancellationToken cancellationToken = default) => SysParmsCachingService.GetOrAddAsync(cancellationToken);

        public Task<Docgroup> GetDocgroupAsync(string due, CancellationToken cancellationToken = default) => DocgroupCachingService.GetDocgroupAsync(due, cancellationToken);

        public Task<Department> GetDepartmentAsync(string due, CancellationToken cancellationToken = default) => DepartmentCachingService.GetDepartmentAsync(due, cancellationToken);

        public Task<Department> GetDepartmentAsync(long? isnNode, CancellationToken cancellationToken = default) => DepartmentCachingService.GetDepartmentAsync(isnNode, cancellationToken);

        public Task<RefFileSecurityServiceBase> RefFileSecurityAsync(IRefFile refFile, CancellationToken cancellationToken = default)
            => ServiceProvider.GetRequiredService<IRefFileLogicDescriptor>().CreateSecurityServiceAsync(this, refFile, cancellationToken);

        public async Task<ArValueHelperService> ArValueHelperAsync(IKeyedEntity entity, Docgroup docgroup = null, CancellationToken cancellationToken = default)
            => new(await GetDbModelAsync(cancellationToken), await ArDescriptCachingService.GetOrAddAsync(cancellationToken), entity, docgroup);

        /// <summary>
        /// The value of a field of the entity by name; the default when the entity has no such field
        /// or no value.
        /// </summary>
        public T GetValueOrDefault<T>(IKeyedEntity entity, string name)
        {
            if (entity == null || entity.GetType().GetProperty(name) == null || entity[name] is not { } value)
                return default;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)(value.GetType() == type ? value : Convert.ChangeType(value, type));
        }

        /// <summary>
        /// The entity as it was read, before the changes of this operation.
        /// </summary>
        public T GetOriginalEntity<T>(T entity) where T : class, IKeyedEntity
            => (T)DataContext.Entry(entity).OriginalValues.ToObject();

        /// <summary>
        /// The links of a card or project (its key is the field keyName) of the given kind.
        /// </summary>
        public async Task<ICollection<IRefLink>> GetRefLinkListAsync(IKeyedEntity doc, string keyName, long? kindDoc, CancellationToken cancellationToken = default, CacheUse cacheUse = CacheUse.Normal)
            => (await GetEntitiesAsync<IRefLink>(cancellationToken, cacheUse, ("IsnRefDoc", doc[keyName]), ("KindDoc", kindDoc))).ToList();

        /// <summary>
        /// The link back from the linked document: the pair link type, the two documents swapped.
        /// </summary>
        public async Task<IRefLink> GetPareRefLinkAsync(IRefLink refLink, CancellationToken cancellationToken = default)
        {
            var linkCl = await GetEntityFromReferenceAsync(refLink, p => p.LinkCl, cancellationToken);
            return linkCl == null ? null : await GetEntityAsync<IRefLink>(cancellationToken, ("IsnRefDoc", refLink.IsnLinkedDoc),
                ("IsnLinkedDoc", refLink.IsnRefDoc), ("IsnCllink", linkCl.IsnPareLink));
        }

        /// <summary>
        /// The pair of a link type: the one of its navigation when given, else the link type whose
        /// key is its IsnPareLink; none while it names none (0 or less).
        /// </summary>
        public async Task<ILinkCl> GetPareLinkAsync(ILinkCl link, CancellationToken cancellationToken = default)
            => link.PareLinkCl ?? (link.IsnPareLink > 0
                ? await GetEntityAsync<ILinkCl>(cancellationToken, (nameof(ILinkCl.IsnLclassif), link.IsnPareLink))
                : null);

        /// <summary>
        /// The department of the current card, or its nearest parent, that is linked to an
        /// organization.
        /// </summary>
        public async Task<IDepartment> GetLinkedOrganizDepForCurrentCardAsync(CancellationToken cancellationToken = default)
        {
            var due = DeloContext?.ViewContext?.CurrentCardDue;
            if (string.IsNullOrEmpty(due))
                return null;
            var departments = await DataContext.Departments.AsNoTracking()
                .Where(p => due.StartsWith(p.Due) && p.DueLinkOrganiz != null && p.DueLinkOrganiz != "")
                .ToListAsync(cancellationToken);
            return departments.OrderByDescending(p => p.Due.Length).FirstOrDefault();
        }

        /// <summary>
        /// The docgroup that numbers the cards of the given one: itself or its nearest parent with
        /// its own numbering.
        /// </summary>
        public async Task<IDocgroupCl> GetDocgroupClWithDocnumberFlagAsync(IDocgroupCl docgroup, CancellationToken cancellationToken = default)
        {
            var current = docgroup;
            while (current != null && current.DocnumberFlag != 1 && current.IsnHighNode != null)
                current = await GetEntityByKeyAsync<IDocgroupCl>(nameof(IDocgroupCl.IsnNode), current.IsnHighNode, cancellationToken);
            return current ?? docgroup;
        }

        public async Task<DocRcInstanceEnumerator> CreateDocRcInstanceEnumeratorAsync(IDocRc docRc, MarkMode markMode, CancellationToken cancellationToken = default)
        {
            var refSends = (await GetEntitiesAsync<IRefSend>(cancellationToken, CacheUse.Normal, (nameof(IRefSend.IsnRefDoc), docRc.IsnDoc))).ToList();
            var journals = (await GetEntitiesAsync<IJournal>(cancellationToken, CacheUse.Normal, ("IsnDoc", docRc.IsnDoc))).ToList();
            return new DocRcInstanceEnumerator(docRc, true, refSends, journals, markMode);
        }

        /// <summary>
        /// The next order number of the cards of a numbering docgroup in a year (and organization),
        /// taken under a lock on that numbering so that two sessions never get the same one.
        /// </summary>
        public async Task<(long num, int year)> ReserveDocNumAsync(string dueDocgroup, int year, string dueCard, long isnPerson, long? isnOrganiz, CancellationToken cancellationToken = default)
        {
            await DbLock.GetAsync(DataContext.Database, $"Briraria.Delo.DocNum.{dueDocgroup}.{year}.{isnOrganiz}", cancellationToken);
            var from = new DateTime(year, 1, 1);
            var to = from.AddYears(1);
            var max = await DataContext.DocRcs.Where(p => p.DueDocgroup.StartsWith(dueDocgroup) && p.DocDate >= from && p.DocDate < to)
                .MaxAsync(p => p.OrderNum, cancellationToken);
            return ((max ?? 0) + 1, year);
        }

        /// <summary>
        /// The department of the user, the owner of what the user's lists and templates hold.
        /// </summary>
        public string OwnerDue() => User?.UserCl?.DueDep;

        /// <summary>
        /// Whether the operation reads without the user's rights.
        /// </summary>
        public bool IgnoreRights() => Context?.GetVerifyRights() == false;

        /// <summary>
        /// A list that is read once and kept in the shared cache while it is asked for.
        /// </summary>
        public Task<List<T>> ProlongCacheAsync<T>(string hashKey, string ownerDue, string additionalKey, bool ignoreRights,
            Func<CancellationToken, Task<List<T>>> providingFunc, CancellationToken cancellationToken = default)
            => ServiceProvider.GetRequiredService<IAppCache>().GetOrAddAsync($"{hashKey}:{ownerDue}:{additionalKey}:{ignoreRights}",
                () => providingFunc(cancellationToken), new MemoryCacheEntryOptions { SlidingExpiration = TimeSpan.FromMinutes(20) });

        /// <summary>
        /// The rows of T that belong to the code, of the given kind when one is given.
        /// </summary>
        public async Task<List<T>> GetCachedEntityListAsync<T>(string kind, string due, string orderBy, CancellationToken cancellationToken = default) where T : class, IKeyedEntity
        {
            var rows = kind == null
                ? await GetEntitiesAsync<T>(cancellationToken, CacheUse.Normal, ("Due", due))
                : await GetEntitiesAsync<T>(cancellationToken, CacheUse.Normal, ("Due", due), ("Kind", kind));
            return orderBy == null ? rows.ToList() : rows.OrderBy(p => p[orderBy]).ToList();
        }

        /// <summary>
        /// The number of rows of T with a value in the column; with maxCount above zero, counting
        /// stops after maxCount + 1 rows.
        /// </summary>
        public async Task<long> GetCountAsync<T>(int? maxCount, Expression<Func<T, bool>> filter, string column, CancellationToken cancellationToken = default) where T : class
        {
            var query = DataContext.AsQueryable<T>();
            if (filter != null)
                query = query.Where(filter);
            query = query.Where(p => EF.Property<object>(p, column) != null);
            if ((maxCount ?? 0) > 0)
                query = query.Take(maxCount.Value + 1);
            return await query.LongCountAsync(cancellationToken);
        }

        /// <summary>
        /// The departments of a list of departments (its items hold their numbers).
        /// </summary>
        public async Task<List<IDepartment>> GetDepartmentListItemsAsync(long isnList, Expression<Func<IDepartment, bool>> filter = null,
            CancellationToken cancellationToken = default, CacheUse cacheUse = CacheUse.Normal)
        {
            var items = await GetEntitiesAsync<IListItems>(cancellationToken, cacheUse, ("IsnList", isnList));
            var keys = items.Where(p => p.RefIsn != null).OrderBy(p => p.Weight).Select(p => p.RefIsn).ToList();
            var query = DataContext.Departments.AsNoTracking().Where(p => keys.Contains(p.IsnNode));
            if (filter != null)
                query = query.Where(filter);
            var departments = await query.ToListAsync(cancellationToken);
            return departments.OrderBy(p => keys.IndexOf(p.IsnNode)).ToList();
        }

        /// <summary>
        /// The classifier rows of T that a user list holds: the rows whose key column (keyColumn) is
        /// the number of one of the list's items, in the order of the list. With onlyActive, rows
        /// marked deleted (Deleted 1, where T has the column) are left out; with ordernum, only the
        /// rows of that order number (where T has an Ordernum column: the main contact of an
        /// organisation is its first).
        /// </summary>
        public async Task<List<T>> GetClassifFromUserList<T>(long isnList, string keyColumn, bool onlyActive, long? ordernum,
            CacheUse cacheUse = CacheUse.Normal, CancellationToken cancellationToken = default) where T : class
        {
            var items = await GetEntitiesAsync<IListItems>(cancellationToken, cacheUse, ("IsnList", isnList));
            var keys = items.Where(p => p.RefIsn != null).OrderBy(p => p.Weight).Select(p => p.RefIsn).ToList();
            if (keys.Count == 0)
                return new List<T>();
            var query = DataContext.AsQueryable<T>().AsNoTracking().Where(p => keys.Contains(EF.Property<long?>(p, keyColumn)));
            if (onlyActive && typeof(T).GetProperty("Deleted") != null)
                query = query.Where(p => EF.Property<long?>(p, "Deleted") == null || EF.Property<long?>(p, "Deleted") == 0);
            if (ordernum != null && typeof(T).GetProperty("Ordernum") != null)
                query = query.Where(p => EF.Property<long?>(p, "Ordernum") == ordernum);
            var rows = await query.ToListAsync(cancellationToken);
            var key = typeof(T).GetProperty(keyColumn);
            return rows.OrderBy(p => keys.IndexOf((long?)key?.GetValue(p))).ToList();
        }

        /// <summary>
        /// The docgroups of a list of docgroups (its items hold their numbers), in the order of the
        /// list.
        /// </summary>
        public async Task<List<IDocgroupCl>> GetDocgroupListItemsAsync(long isnList, CancellationToken cancellationToken = default,
            CacheUse cacheUse = CacheUse.Normal)
        {
            var items = await GetEntitiesAsync<IListItems>(cancellationToken, cacheUse, ("IsnList", isnList));
            var keys = items.Where(p => p.RefIsn != null).OrderBy(p => p.Weight).Select(p => p.RefIsn).ToList();
            var docgroups = await DataContext.DocgroupCls.AsNoTracking().Where(p => keys.Contains(p.IsnNode)).ToListAsync(cancellationToken);
            return docgroups.OrderBy(p => keys.IndexOf(p.IsnNode)).ToList();
        }

        /// <summary>
        /// The current file of a file's version batch (the one that is not a version itself).
        /// </summary>
        public async Task<IRefFile> GetCurrentRefFileAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            if (refFile.IsnRefFileBatch == null)
                return refFile;
            var batch = await GetEntitiesAsync<IRefFile>(cancellationToken, CacheUse.Normal, ("IsnRefFileBatch", refFile.IsnRefFileBatch));
            return batch.FirstOrDefault(p => p.RefFileType != FileKind.Version && p.RefFileType != FileKind.VersionShared) ?? refFile;
        }

        /// <summary>
        /// The project of the entity: the entity itself or the project it refers to.
        /// </summary>
        public async Task<IPrjRc> GetPrjRcFromEntityAsync(IKeyedEntity entity, CancellationToken cancellationToken = default)
            => entity as IPrjRc ?? await GetEntityFromReferenceAsync<IPrjRc>("PrjRc", entity, cancellationToken);

        /// <summary>
        /// The resolution whose repeat calendar this is: the one of the operation that refers to
        /// it (by its navigation or its key), else its active resolution; none when neither is
        /// found.
        /// </summary>
        public async Task<IResolution> GetResolutionFromRepeatResAsync(IRepeatRes repeatRes, CancellationToken cancellationToken = default)
        {
            var tracked = Extensions.ChangeTrackerExtensions.Get<IResolution>(DataContext.ChangeTracker)
                .Where(p => p.RepeatRes == repeatRes || (repeatRes.IsnRepeatRes != null && p.IsnRepeatRes == repeatRes.IsnRepeatRes))
                .ToList();
            // A resolution changed in this operation comes first: the calendar is saved with it.
            var resolution = tracked.FirstOrDefault(p => DataContext.Entry(p).State != EntityState.Unchanged) ?? tracked.FirstOrDefault();
            if (resolution != null)
                return resolution;
            return repeatRes.IsnActiveResolution == null
                ? null
                : await GetEntityByPrimaryKeyAsync<IResolution>(repeatRes.IsnActiveResolution, cancellationToken);
        }
    }
}
