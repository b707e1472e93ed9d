/*
 * Checks, for a project being saved, the mandatory rules that its docgroup switches on.
 * ValidateMandatoryRulesAsync gets the docgroup from the cache by the project's DueDocgroup and
 * reads its PrjDefaultValues to find out which rules are on. Rules on a single field read the
 * project object directly. Rules that need rows call HasRowsAsync, which combines the rows stored
 * in the database with the added and deleted entities still pending in the context's change
 * tracker. The result therefore reflects the save in progress, not only the stored state.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Platform.Storage.Caching;
using Briraria.Platform.Storage.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Platform.Storage.Services
{
    /// <summary>
    /// Fills one project: its rows, defaults and attributes.
    /// </summary>
    public partial class PrjRcHelperService
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly IDataContext _dataContext;
        private readonly DataContextHelperService _dataContextHelper;
        private readonly DocgroupCachingService _docgroupCachingService;
        private readonly CalendarCachingService _calendarCachingService;
        private readonly IMemoryCacheService<IDataContext> _cache;
        /// <summary>
        /// The project under check; its DueDocgroup, IsnPrj and field values drive every rule.
        /// </summary>
        private readonly IPrjRc _prjRc;

        public PrjRcHelperService(IServiceProvider serviceProvider, IDataContext dataContext, DataContextHelperService dataContextHelper,
            DocgroupCachingService docgroupCachingService, CalendarCachingService calendarCachingService, IMemoryCacheService<IDataContext> cache, IPrjRc prjRc)
            : base(dataContext, dataContextHelper, cache, docgroupCachingService, serviceProvider)
        {
            _serviceProvider = serviceProvider;
            _dataContext = dataContext;
            _dataContextHelper = dataContextHelper;
            _docgroupCachingService = docgroupCachingService;
            _calendarCachingService = calendarCachingService;
            _cache = cache;
            _prjRc = prjRc;
        }

        /// <summary>
        /// Checks the given mandatory rules (keys of <see cref="PrjDefaultValuesExtensions.AllMandatoryRules"/>)
        /// that the project's docgroup switches on: the field or the rows each rule names must be
        /// filled, the changes of the current save included. The first rule that fails throws
        /// PRJ_MANDATORY_RULE with the rule's key; unknown keys are ignored.
        /// </summary>
        public async Task ValidateMandatoryRulesAsync(IEnumerable<string> rules, CancellationToken cancellationToken = default)
        {
            // The docgroup's PrjDefaultValues decide which of the requested rules are active for
            // this project.
            var docgroup = await _docgroupCachingService.GetDocgroupAsync(_prjRc.DueDocgroup, cancellationToken);
            var defaults = docgroup.PrjDefaultValues;
            var isnPrj = _prjRc.IsnPrj;

            // Keys that differ only in case are checked once, so "annotat_m" and "ANNOTAT_M" give
            // a single check.
            foreach (var rule in rules.Distinct(StringComparer.OrdinalIgnoreCase))
            {
                // Upper-casing lets both the docgroup lookup and the switch below see one spelling
                // of the key.
                var key = rule.ToUpperInvariant();
                // A rule the docgroup does not switch on is skipped, even when the caller asked
                // for it.
                if (!defaults.GetValueAsBool(key))
                {
                    continue;
                }

                // A text field counts as filled only if it holds a non-blank character, so a value
                // of "  " fails. Each row rule passes the same filter twice: once as a query for
                // the stored rows and once as a delegate for tracked entities. Executors count
                // only when IsExec is 1, and signers and visa holders are told apart by Kind.
                bool filled = key switch
                {
                    "ANNOTAT_M" => !string.IsNullOrWhiteSpace(_prjRc.Annotat),
                    "CONSISTS_M" => !string.IsNullOrWhiteSpace(_prjRc.Consists),
                    "TERM_EXEC_M" => _prjRc.PlanDate != null,
                    "FREE_NUM_M" => !string.IsNullOrWhiteSpace(_prjRc.FreeNum),
                    PrjDefaultValuesExtensions.PSND_M => await HasRowsAsync(_dataContext.PrjRefSends.Where(p => p.IsnRefDoc == isnPrj),
                        p => p.IsnRefDoc == isnPrj, p => p.IsnPrjRefSend, cancellationToken),
                    PrjDefaultValuesExtensions.PRUB_M => await HasRowsAsync(_dataContext.PrjRefRubrics.Where(p => p.IsnRefPrj == isnPrj),
                        p => p.IsnRefPrj == isnPrj, p => p.IsnPrjRefRubric, cancellationToken),
                    PrjDefaultValuesExtensions.ISN_PERSON_EXE_M => await HasRowsAsync(_dataContext.PrjExecs.Where(p => p.IsnPrj == isnPrj && p.IsExec == 1),
                        p => p.IsnPrj == isnPrj && p.IsExec == 1, p => p.IsnPrjExec, cancellationToken),
                    PrjDefaultValuesExtensions.SIGN_ISN_LIST_M => await HasRowsAsync(_dataContext.PrjVisaSigns.Where(p => p.IsnPrj == isnPrj && p.Kind == VisaSignKind.Sign),
                        p => p.IsnPrj == isnPrj && p.Kind == VisaSignKind.Sign, p => p.IsnPrjVisaSign, cancellationToken),
                    PrjDefaultValuesExtensions.VISA_ISN_LIST_M => await HasRowsAsync(_dataContext.PrjVisaSigns.Where(p => p.IsnPrj == isnPrj && p.Kind == VisaSignKind.Visa),
                        p => p.IsnPrj == isnPrj && p.Kind == VisaSignKind.Visa, p => p.IsnPrjVisaSign, cancellationToken),
                    // Project files are the current files (type 4, not versions) of the project.
                    "FILE_M" => await HasRowsAsync(_dataContext.RefFiles.Where(p => p.IsnRefDoc == isnPrj && p.RefFileType == Constants.RefFileType.RefFilePrj),
                        p => p.IsnRefDoc == isnPrj && p.RefFileType == Constants.RefFileType.RefFilePrj, p => p.IsnRefFile, cancellationToken),
                    _ => true,
                };

                // The error carries the upper-cased key, so a request for "file_m" reports
                // "FILE_M". Rules after the failing one are not checked.
                if (!filled)
                {
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("PRJ_MANDATORY_RULE", key);
                }
            }
        }

        /// <summary>
        /// Whether rows remain once the current save is applied: the saved rows not deleted in
        /// this save, or rows added in it.
        /// </summary>
        private async Task<bool> HasRowsAsync<T>(IQueryable<T> saved, Func<T, bool> belongs, Func<T, long?> key, CancellationToken cancellationToken)
            where T : class, Briraria.Platform.Storage.IKeyedEntity
        {
            // Keys of every tracked entity of type T in the Deleted state, not only those of this
            // project. They are matched by key against the stored rows below.
            var deletedKeys = _dataContext.ChangeTracker.Get<T>(e => e.State == EntityState.Deleted)
                .Select(key).ToHashSet();
            // One pending added entity that passes the filter is enough, and the database is then
            // not queried.
            if (_dataContext.ChangeTracker.Get<T>(e => e.State == EntityState.Added).Any(belongs))
            {
                return true;
            }
            // Rows loaded without tracking carry their stored values, so a tracked row that is
            // modified but not deleted is judged by its database values.
            var savedRows = await saved.AsNoTracking().ToListAsync(cancellationToken);
            // Example: stored rows with keys 5 and 6 and key 5 deleted gives true; with both 5 and
            // 6 deleted it gives false.
            return savedRows.Any(p => !deletedKeys.Contains(key(p)));
        }
    }
}
