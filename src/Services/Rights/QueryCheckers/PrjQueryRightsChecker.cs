/*
 * Restricts queries over project registration cards and their dependent records to rows the
 * current user may read. AddRightsCheckInnerAsync builds one predicate over IPrjRc, chooses it by
 * view mode, and applies it inside paging: directly for card queries, or through a join on the
 * card key for other types. ApplyReverseAsync only passes card queries to the visited-nodes
 * helper. RegPrjSearchExprAsync is public and static so the registration predicate can be built
 * from a data context and cached system parameters alone.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Extensions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
namespace Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers
{
    public class PrjQueryRightsChecker : BaseQueryRightsChecker
    {
        /// <summary>
        /// Every type listed here needs its own arm in the switch in AddRightsCheckInnerAsync,
        /// because any other source type throws WrongTypeException.
        /// </summary>
        public static readonly HashSet<Type> SupportedTypes = new HashSet<Type>
        {
            typeof(IPrjRc),
            typeof(IPrjExec),
            typeof(IPrjFolderItem),
            typeof(IPrjForum),
            typeof(IPrjRefRubric),
            typeof(IPrjRefSend),
            typeof(IPrjReturn),
            typeof(IPrjVisaSign),
            typeof(IArPrjValue),
            typeof(IPrjRcDossier),
        };

        private readonly RefLinkVisitedNodesHelperService _visitedNodesHelper;
        private readonly SysParmsCachingService _sysParmsCachingService;

        public PrjQueryRightsChecker(
            IServiceProvider serviceProvider,
            User user)
            : base(serviceProvider, user)
        {
            _visitedNodesHelper = serviceProvider.GetRequiredService<RefLinkVisitedNodesHelperService>();
            _sysParmsCachingService = serviceProvider.GetRequiredService<SysParmsCachingService>();
        }

        protected override bool SkipCheckRightsForMutation => true;

        /// <summary>
        /// The whole filter is skipped when the query is already linked to IPrjRc or IPrjVisaSign.
        /// </summary>
        protected override async Task AddRightsCheckInnerAsync<T>(QueryContext<T> context)
        {
            // Префильтруем выборку по проверке доступа к регистрационным картам
            if (!(context.IsLinked<IPrjRc>() || context.IsLinked<IPrjVisaSign>()))
            {
                // Default rule: a card is visible only when PrjRcReadViews has a row pairing its
                // IsnPrj with the current user id.
                Expression<Func<IPrjRc, bool>> searchExpr =
                    p => DataContext.PrjRcReadViews
                        .Any(v => v.IsnPrj == p.IsnPrj &&
                            v.IsnLclassif == UserId);

                // На журнале учета рассылки должен был зарегистрированный в системе документ
                if (context.GetDeloContext().ViewContext.VcMode.Contains("RegPrj", StringComparison.OrdinalIgnoreCase))
                {
                    // This replaces the default rule rather than adding to it, but the
                    // registration predicate still ORs in the same read-view check.
                    searchExpr = await RegPrjSearchExprAsync(DataContext, _sysParmsCachingService, UserId, context.CancellationToken);
                }

                // This test runs after the RegPrj test, so a mode such as "FromRc.RegPrj" ends up
                // with no restriction, because p => true overwrites the registration predicate.
                if (context.GetDeloContext().ViewContext.VcMode.StartsWith("FromRc.", StringComparison.OrdinalIgnoreCase))
                {
                    searchExpr = p => true;
                }

                // A card query that is already linked to IRefLink is left unfiltered, and the
                // predicate built above is discarded.
                if (context.Source is IQueryable<IPrjRc> && context.IsLinked<IRefLink>())
                {
                    return;
                }

                // Оборачиваем запрос к БД в прокси, чтобы выполнять наложения условий проекций после возможных join-ов
                context.Source = context.Source switch
                {
                    IQueryable<IPrjRc> q => q.ModifyQueryInsidePaging(prj => prj.Where(searchExpr)) as IQueryable<T>,
                    IQueryable<IPrjForum> q => q.ModifyQueryInsidePaging(prj => prj.Join(DataContext.PrjRcs.Where(searchExpr), prj => prj.IsnPrj, v => v.IsnPrj, (prj, v) => prj)) as IQueryable<T>,
                    IQueryable<IPrjReturn> q => q.ModifyQueryInsidePaging(prj => prj.Join(DataContext.PrjRcs.Where(searchExpr), prj => prj.IsnPrj, v => v.IsnPrj, (prj, v) => prj)) as IQueryable<T>,
                    IQueryable<IPrjRefSend> q => q.ModifyQueryInsidePaging(prj => prj.Join(DataContext.PrjRcs.Where(searchExpr), prj => prj.IsnRefDoc, v => v.IsnPrj, (prj, v) => prj)) as IQueryable<T>,
                    IQueryable<IPrjVisaSign> q => q.ModifyQueryInsidePaging(prj => prj.Join(DataContext.PrjRcs.Where(searchExpr), prj => prj.IsnPrj, v => v.IsnPrj, (prj, v) => prj)) as IQueryable<T>,
                    IQueryable<IPrjExec> q => q.ModifyQueryInsidePaging(prj => prj.Join(DataContext.PrjRcs.Where(searchExpr), prj => prj.IsnPrj, v => v.IsnPrj, (prj, v) => prj)) as IQueryable<T>,
                    IQueryable<IPrjFolderItem> q => q.ModifyQueryInsidePaging(prj => prj.Join(DataContext.PrjRcs.Where(searchExpr), prj => prj.IsnPrj, v => v.IsnPrj, (prj, v) => prj)) as IQueryable<T>,
                    IQueryable<IPrjRefRubric> q => q.ModifyQueryInsidePaging(prj => prj.Join(DataContext.PrjRcs.Where(searchExpr), prj => prj.IsnRefPrj, v => v.IsnPrj, (prj, v) => prj)) as IQueryable<T>,
                    IQueryable<IArPrjValue> q => q.ModifyQueryInsidePaging(prj => prj.Join(DataContext.PrjRcs.Where(searchExpr), prj => prj.IsnPrj, v => v.IsnPrj, (prj, v) => prj)) as IQueryable<T>,
                    IQueryable<IPrjRcDossier> q => q.ModifyQueryInsidePaging(prj => prj.Join(DataContext.PrjRcs.Where(searchExpr), prj => prj.IsnPrj, v => v.IsnPrj, (prj, v) => prj)) as IQueryable<T>,
                    _ => throw WrongTypeException<T>(nameof(AddRightsCheckInnerAsync)),
                };
            }
        }

        /// <summary>
        /// Only card queries are handed to the visited-nodes cache; every other source type
        /// completes without doing anything.
        /// </summary>
        public override Task ApplyReverseAsync<T>(QueryContext<T> context)
        {
            if (context.Source is not IQueryable<IPrjRc>)
            {
                return Task.CompletedTask;
            }

            _visitedNodesHelper.AddToCache(context);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Card p passes when some current card (CurrentFlag 1) at stage 7 or 8 in the same batch
        /// meets the security, doc-group and visa conditions below, or when PrjRcReadViews grants p
        /// to the user directly.
        /// </summary>
        public static async Task<Expression<Func<IPrjRc, bool>>> RegPrjSearchExprAsync(IDataContext dataContext, SysParmsCachingService sysParmsCachingService, long userId, CancellationToken cancellationToken = default)
        {
            var prjSecurlevelConsider = false;
            var prjRegLimitNo = false;

            // Parameters are read when the expression is built, so an expression that has already
            // been returned keeps those values.
            var sysParms = await sysParmsCachingService.GetOrAddAsync(cancellationToken);
            prjSecurlevelConsider = sysParms.PrjRcSecurlevelConsider();
            prjRegLimitNo = sysParms.PrjRegLimit() == "NO";

            // Doc-group rule: among the user's function-1 doc-group rows whose Due is a prefix of
            // the card's DueDocgroup, the longest Due wins, and its Allowed must be 1. For
            // example, with rows "0.1." (Allowed 1) and "0.1.2." (Allowed 0) and DueDocgroup
            // "0.1.2.5.", the longer row decides and access is denied. With no matching row,
            // DefaultIfEmpty yields 0, which also denies. The security-level check applies only
            // when its parameter is on. Unless the registration-limit parameter equals "NO", a
            // kind-1 visa row must also exist whose signer's department Due equals the Due of one
            // of the user's cards, and that card must pass the same doc-group rule.
            Expression<Func<IPrjRc, bool>> searchExpr = p => dataContext.PrjRcs
                    .Where(cur => cur.IsnPrjBatch == p.IsnPrjBatch && cur.CurrentFlag == 1 && (cur.PrjStage == 7 || cur.PrjStage == 8))
                    .Where(cur => (!prjSecurlevelConsider || dataContext.UserSecurs.Any(us => us.IsnLclassif == userId && us.Securlevel == cur.Securlevel))
                        && dataContext.UserCards
                            .Any(uc => uc.IsnLclassif == userId && uc.UserCardDocgroups.Where(ucd => ucd.IsnLclassif == userId && ucd.FuncNum == 1 && EF.Functions.Like(cur.DueDocgroup, ucd.Due + "%")).OrderByDescending(ucd => ucd.Due.Length)
                                .Select(ucd => ucd.Allowed).DefaultIfEmpty().FirstOrDefault() == 1)
                        && (prjRegLimitNo || dataContext.PrjVisaSigns.Any(vs => (int)vs.Kind == 1 && vs.IsnPrj == cur.IsnPrj && dataContext.UserCards
                            .Any(uc => uc.IsnLclassif == userId && uc.Due == vs.PersonDepartment.DepartmentDue && uc.UserCardDocgroups.Where(ucd => ucd.IsnLclassif == userId && ucd.FuncNum == 1 && EF.Functions.Like(cur.DueDocgroup, ucd.Due + "%")).OrderByDescending(ucd => ucd.Due.Length)
                                .Select(ucd => ucd.Allowed).DefaultIfEmpty().FirstOrDefault() == 1))))
                    .Any()
                || dataContext.PrjRcReadViews
                    .Any(v => v.IsnPrj == p.IsnPrj &&
                        v.IsnLclassif == userId);

            return searchExpr;
        }
    }
}
