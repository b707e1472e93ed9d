using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Services
{
    /// <summary>
    /// The lookups and stores that the project draft's logic (PrjRcMutationLogic) calls: its
    /// numbering, the organization codes of its number, its text storage and its transport.
    /// </summary>
    public partial class DataContextHelperService : IHasFileCategory
    {
        /// <summary>
        /// The key of the file category of the id; none when there is no such category.
        /// </summary>
        public long? GetFileCategoryIsnFromIsl(long? isl)
            => isl == null ? null : DataContext.FileCategoryCls.AsNoTracking().Where(p => p.IsnLclassif == isl).Select(p => p.IsnLclassif).FirstOrDefault();

        public FileCategoryCachingService FileCategoryCachingService => ServiceProvider.GetRequiredService<FileCategoryCachingService>();

        public UfolderCacheService UfolderCacheService => new(DataContext);

        public TolkFunctions TolkFunctions => new(DataContext, this);

        public FileStorageFunctions FileStorageFunctions => new(DataContext, this);

        public PrjRefFunctions PrjRefFunctions => new(DataContext, this);

        public TransitionsSchemeHelper TransitionsSchemeHelper => new(DataContext, ServiceProvider);

        /// <summary>
        /// Gives a project's order number back to the free numbers of the numbering docgroup of the
        /// given one, as ReturnNumAsync does for the cards (prj_numcreation, no organization base).
        /// </summary>
        public async Task ReturnPrjNumAsync(string dueDocgroup, int year, long num, string kind, string userId, CancellationToken cancellationToken = default)
        {
            var docgroup = await GetDocgroupAsync(dueDocgroup, cancellationToken);
            var numbering = await GetDocgroupClWithDocnumberFlagAsync(docgroup.DocgroupCl, cancellationToken);
            var isnDocgroup = numbering.IsnNode;
            var user = string.IsNullOrEmpty(userId) ? null : userId;
            const long isnNumBase = -1;
            var exists = await DataContext.PrjNumcreations.AnyAsync(p => p.IsnDocgroup == isnDocgroup && p.YearNumber == year
                && p.CurrentNumber == num && p.IsnNumBase == isnNumBase, cancellationToken);
            if (exists)
                return;
            await ExecuteAsync($"insert into prj_numcreation (isn_docgroup, year_number, current_number, isn_num_base, user_id) values ({isnDocgroup}, {(long)year}, {num}, {isnNumBase}, {user})",
                cancellationToken);
        }

        /// <summary>
        /// The next order number of the projects of a numbering docgroup (its node) in a year and
        /// organization base: the smallest free number that no other session holds, else the one
        /// after the greatest of the projects of the docgroup and those below it. Taken under the
        /// lock of that numbering, as ChangePrjNumcreationAsync takes it.
        /// </summary>
        public async Task<long> GetPrjNum2Async(long isnNode, int year, long isnNumBase, CancellationToken cancellationToken = default)
        {
            await DbLock.GetAsync(DataContext.Database, $"Briraria.Delo.PrjNum.{isnNode}.{year}.{isnNumBase}", cancellationToken);
            var session = GetBrirariaSessionId();
            var free = await DataContext.PrjNumcreations.AsNoTracking()
                .Where(p => p.IsnDocgroup == isnNode && p.YearNumber == year && p.IsnNumBase == isnNumBase
                    && (p.UserId == null || p.UserId == session))
                .OrderBy(p => p.CurrentNumber)
                .Select(p => p.CurrentNumber)
                .FirstOrDefaultAsync(cancellationToken);
            if (free is > 0)
                return free.Value;

            var docgroup = await GetEntityByKeyAsync<IDocgroupCl>(nameof(IDocgroupCl.IsnNode), isnNode, cancellationToken);
            var due = docgroup?.Due ?? string.Empty;
            var from = new DateTime(year, 1, 1);
            var to = from.AddYears(1);
            var max = await DataContext.PrjRcs.Where(p => p.DueDocgroup.StartsWith(due) && p.PrjDate >= from && p.PrjDate < to)
                .MaxAsync(p => p.OrderNum, cancellationToken);
            return (max ?? 0) + 1;
        }

        /// <summary>
        /// The kind of the author's organization unit of a new project: that of the current user's
        /// department (its IsNode); none when the user has no department.
        /// </summary>
        public async Task<long?> GetAuthorOrgUnitKindAsync(CancellationToken cancellationToken = default)
        {
            var due = User?.UserCl?.DueDep;
            if (string.IsNullOrEmpty(due))
                return null;
            return (await GetDepartmentAsync(due, cancellationToken))?.Dep?.IsNode;
        }

        /// <summary>
        /// A security group (its group code and level) by its key.
        /// </summary>
        public Task<ISgroup> GetSgroupAsync(long isnSgroup, CancellationToken cancellationToken = default)
            => GetEntityByKeyAsync<ISgroup>(nameof(ISgroup.IsnSgroup), isnSgroup, cancellationToken);

        /// <summary>
        /// The code of the organization that the department (by its node) is linked to.
        /// </summary>
        public async Task<string> GetLinkedOrgUnitSidAsync(long isnNode, CancellationToken cancellationToken = default)
            => (await GetEntityByKeyAsync<IDepartment>(nameof(IDepartment.IsnNode), isnNode, cancellationToken))?.DueLinkOrganiz;

        /// <summary>
        /// The code of the organization that the current user's department, or its nearest parent,
        /// is linked to.
        /// </summary>
        public async Task<string> GetLinkedOrgUnitSidForCurrentUserAsync(CancellationToken cancellationToken = default)
        {
            var due = User?.UserCl?.DueDep;
            if (string.IsNullOrEmpty(due))
                return null;
            var departments = await DataContext.Departments.AsNoTracking()
                .Where(p => due.StartsWith(p.Due) && p.DueLinkOrganiz != null && p.DueLinkOrganiz != "")
                .ToListAsync(cancellationToken);
            return departments.OrderByDescending(p => p.Due.Length).FirstOrDefault()?.DueLinkOrganiz;
        }

        /// <summary>
        /// The docgroup row (the classifier) of a project's or card's docgroup.
        /// </summary>
        public async Task<IDocgroupCl> GetDocgroupClClassAsync(string dueDocgroup, IKeyedEntity owner, CancellationToken cancellationToken = default)
            => (await GetDocgroupAsync(dueDocgroup, cancellationToken)).DocgroupCl;

        /// <summary>
        /// The registered extension mapping (of type T) that includes the file extension; none when
        /// no mapping includes it.
        /// </summary>
        public T GetExtensionMappingServicesByIncludedExtensionName<T>(string extension) where T : ExtensionMapping
            => string.IsNullOrEmpty(extension)
                ? null
                : ServiceProvider.GetServices<T>().FirstOrDefault(p => p.IncludedExtensionNames.Contains(extension.TrimStart('.'), StringComparer.OrdinalIgnoreCase));

        /// <summary>
        /// Adds to the project copies of the given files (by their keys) as its own files.
        /// </summary>
        public async Task AddRefIntBufsAsync(IPrjRc prjRc, IEnumerable<long> fileIds, CancellationToken cancellationToken = default)
        {
            foreach (var fileId in fileIds)
            {
                var source = await DataContext.RefFiles.AsNoTracking().SingleAsync(p => p.IsnRefFile == fileId, cancellationToken);
                var copy = DataContext.CreateRefFile();
                copy.IsnRefFile = await GetSeqAsync("seq_ref_file", cancellationToken);
                copy.RefFileType = FileKind.File;
                copy.IsnRefDoc = prjRc.IsnPrj;
                copy.KindDoc = (long)LinkedDocType.Task;
                copy.Name = source.Name;
                copy.Description = source.Description;
                copy.IsnFileType = source.IsnFileType;
                copy.Contents = source.Contents;
                copy.Securlevel = source.Securlevel;
                DataContext.Entry(copy).State = EntityState.Added;
            }
        }
    }
}
