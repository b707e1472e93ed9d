using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Overrides;
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Services
{
    /// <summary>
    /// What the registration card's logic asks of the database: its numbering (free numbers
    /// returned and taken again), its plan dates, the organization of a department, its copies.
    /// </summary>
    public partial class DataContextHelperService
    {
        public IRefFileFunctionsOverride RefFileFunctions => ServiceProvider.GetRequiredService<IRefFileFunctionsOverride>();

        /// <summary>
        /// Runs one statement, written alike for every database; the values are parameters.
        /// </summary>
        public Task<int> ExecuteAsync(FormattableString sql, CancellationToken cancellationToken = default)
            => ExecuteAsync(sql, sql, sql, cancellationToken);

        /// <summary>
        /// The docgroups of a user list (its items point at docgroup nodes), in the list's order.
        /// </summary>
        public async Task<List<IDocgroupCl>> GetDocgroupListItemsAsync(long isnList, CancellationToken cancellationToken = default)
        {
            var items = await GetEntitiesAsync<IListItems>(cancellationToken, CacheUse.Normal, ("IsnList", isnList));
            var keys = items.Where(p => p.RefIsn != null).OrderBy(p => p.Weight).Select(p => p.RefIsn).ToList();
            var docgroups = await DataContext.DocgroupCls.AsNoTracking().Where(p => keys.Contains(p.IsnNode)).ToListAsync(cancellationToken);
            return docgroups.OrderBy(p => keys.IndexOf(p.IsnNode)).ToList();
        }

        /// <summary>
        /// The department given, or its nearest parent, that is linked to an organization.
        /// </summary>
        public async Task<IDepartment> GetLinkedOrganizDepForDepAsync(string due, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(due))
                return null;
            var departments = await DataContext.Departments.AsNoTracking()
                .Where(p => due.StartsWith(p.Due) && p.DueLinkOrganiz != null && p.DueLinkOrganiz != "")
                .ToListAsync(cancellationToken);
            return departments.OrderByDescending(p => p.Due.Length).FirstOrDefault();
        }

        /// <summary>
        /// Gives an order number back to the free numbers of the numbering docgroup of the given
        /// one, for the year and the organization numbering base (-1 none), so that the next card
        /// takes it. kind is the numbered object ("R" a card, "P" a project) and userId the session
        /// that holds it reserved ("" none). A number already free stays once.
        /// </summary>
        public async Task ReturnNumAsync(string dueDocgroup, int year, long num, string kind, string userId, long isnNumBase, CancellationToken cancellationToken = default)
        {
            var docgroup = await GetDocgroupAsync(dueDocgroup, cancellationToken);
            var numbering = await GetDocgroupClWithDocnumberFlagAsync(docgroup.DocgroupCl, cancellationToken);
            var isnDocgroup = numbering.IsnNode;
            var user = string.IsNullOrEmpty(userId) ? null : userId;
            var exists = await DataContext.Numcreations.AnyAsync(p => p.IsnDocgroup == isnDocgroup && p.YearNumber == year
                && p.CurrentNumber == num && p.IsnNumBase == isnNumBase, cancellationToken);
            if (exists)
                return;
            await ExecuteAsync($"insert into numcreation (isn_docgroup, year_number, current_number, isn_num_base, user_id) values ({isnDocgroup}, {(long)year}, {num}, {isnNumBase}, {user})",
                cancellationToken);
        }

        /// <summary>
        /// The next order number of a numbering docgroup (its node) in a year and organization
        /// base: the smallest free number returned earlier that no other session holds, else the
        /// one after the greatest number of the cards of the docgroup and those below it. Taken
        /// under a lock on that numbering, so that two sessions never get the same one.
        /// </summary>
        public async Task<long> GetNum2Async(long isnNode, int year, long? sessionId, long isnNumBase, CancellationToken cancellationToken = default)
        {
            await DbLock.GetAsync(DataContext.Database, $"Briraria.Delo.DocNum.{isnNode}.{year}.{isnNumBase}", cancellationToken);
            var session = sessionId?.ToString();
            var free = await DataContext.Numcreations.AsNoTracking()
                .Where(p => p.IsnDocgroup == isnNode && p.YearNumber == year && p.IsnNumBase == isnNumBase
                    && (p.UserId == null || p.UserId == session))
                .OrderBy(p => p.CurrentNumber)
                .Select(p => p.CurrentNumber)
                .FirstOrDefaultAsync(cancellationToken);
            if (free is > 0)
                return free.Value;

            var docgroup = await GetEntityByKeyAsync<IDocgroupCl>(nameof(IDocgroupCl.IsnNode), isnNode, cancellationToken);
            var due = docgroup?.Due ?? string.Empty;
            var max = await DataContext.DocRcs.Where(p => p.DueDocgroup.StartsWith(due) && p.DocYear == year)
                .MaxAsync(p => p.OrderNum, cancellationToken);
            return (max ?? 0) + 1;
        }

        /// <summary>
        /// Changes the kind of a stored card at once, before its entity is saved with the kind.
        /// </summary>
        public Task<int> AdjustRcKindDocAsync(long isnDoc, long kindDoc, CancellationToken cancellationToken = default)
            => ExecuteAsync($"update doc_rc_ set kind_doc = {kindDoc} where isn_doc = {isnDoc}", cancellationToken);

        /// <summary>
        /// The properties of the entity type that are columns of its table.
        /// </summary>
        public async Task<HashSet<string>> GetDbModelColumnsAsync<T>(CancellationToken cancellationToken = default) where T : class, IKeyedEntity
            => (await GetDbModelAsync(cancellationToken)).GetTableColumns(typeof(T)).ToHashSet();

        /// <summary>
        /// The copies of the card from its rows at hand (loaded or tracked, deleted ones left out).
        /// </summary>
        public DocRcInstanceEnumerator CreateDocRcInstanceEnumerator(IDocRc docRc)
        {
            var refSends = DataContext.ChangeTracker.Get<IRefSend>(e => e.State != EntityState.Deleted).Where(p => p.IsnRefDoc == docRc.IsnDoc);
            var journals = DataContext.ChangeTracker.Get<IJournal>(e => e.State != EntityState.Deleted).Where(p => p.IsnDoc == docRc.IsnDoc);
            return new DocRcInstanceEnumerator(docRc, true, refSends.ToList(), journals.ToList());
        }

        /// <summary>
        /// The copies of the card by the marking of the docgroup's rules (by the Specimen list).
        /// </summary>
        public async Task<DocRcInstanceEnumerator> CreateDocRcInstanceEnumeratorAsync(IDocRc docRc, MarkKind markKind, CancellationToken cancellationToken = default)
        {
            var refSends = (await GetEntitiesAsync<IRefSend>(cancellationToken, CacheUse.Normal, ("IsnRefDoc", docRc.IsnDoc))).ToList();
            var journals = (await GetEntitiesAsync<IJournal>(cancellationToken, CacheUse.Normal, ("IsnDoc", docRc.IsnDoc))).ToList();
            return new DocRcInstanceEnumerator(docRc, true, refSends, journals);
        }
    }
}
