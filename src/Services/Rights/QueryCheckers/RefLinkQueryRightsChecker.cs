/*
 * Limits queries over reference links to rows the current user may read. Links of kind 7 are kept
 * when the referenced project passes a project read check. Links of kinds 1 to 3 are kept when the
 * referenced document passes a document read check. The two filtered sets are combined with Union
 * inside paging. Queries linked to project or document records, and owner queries linked to ref
 * links, return without changing the source. Both read checks start from the user's read views and
 * can be replaced by a visited-nodes expression or a RegPrj expression.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Platform.Storage.Extensions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.Extensions.DependencyInjection;
namespace Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers
{
    public class RefLinkQueryRightsChecker : BaseQueryRightsChecker
    {
        public static readonly HashSet<Type> SupportedTypes = new HashSet<Type>
        {
            typeof(IRefLink),
            typeof(IRefLinkOwner)
        };

        private readonly RefLinkVisitedNodesHelperService _visitedNodesHelper;
        private readonly SysParmsCachingService _sysParmsCachingService;

        public RefLinkQueryRightsChecker(
            IServiceProvider serviceProvider,
            Services.Caching.Model.User user) : base(serviceProvider, user)
        {
            _visitedNodesHelper = serviceProvider.GetRequiredService<RefLinkVisitedNodesHelperService>();
            _sysParmsCachingService = serviceProvider.GetRequiredService<SysParmsCachingService>();
        }

        protected override bool SkipCheckRightsForMutation => true;

        protected override async Task AddRightsCheckInnerAsync<T>(QueryContext<T> context)
        {
            if (context.IsLinked<IPrjRc>() || context.IsLinked<IDocRc>())
                return;
            if (context.Source is IQueryable<IRefLinkOwner> && context.IsLinked<IRefLink>())
                return;
            var source = context.Source;
            var refLink = source as IQueryable<IRefLink>;
            // An IRefLinkOwner source not linked to IRefLink reaches this point and throws, even
            // though SupportedTypes lists that type.
            if (refLink is null)
            {
                throw WrongTypeException<T>($"{nameof(AddRightsCheckInnerAsync)}");
            }

            var docRcVisitor = new DocRcQueryVisitedNodesVisitor();
            docRcVisitor.Visit(context.Source.Expression);

            Expression<Func<IDocRc, bool>> searchExpr = p => DataContext.DocRcReadViews
                .Any(v => v.IsnLclassif == UserId && v.IsnDoc == p.IsnDoc);

            // If the helper returns null, the default check against DocRcReadViews stays in force.
            if (docRcVisitor.CheckVisitedNodes)
            {
                var visitedNodesExpr = _visitedNodesHelper.DocRcQueryAndVisitedNodes(UserId);
                if (visitedNodesExpr != null)
                {
                    searchExpr = visitedNodesExpr;
                }
            }

            Expression<Func<IPrjRc, bool>> searchExprPrj = p => DataContext.PrjRcReadViews
                .Any(v => v.IsnPrj == p.IsnPrj && v.IsnLclassif == UserId);

            // The match ignores case, so a mode such as "viewregprj" also switches to the RegPrj
            // project expression.
            if (context.GetDeloContext().ViewContext.VcMode.Contains("RegPrj", StringComparison.OrdinalIgnoreCase))
            {
                searchExprPrj =
                    await PrjQueryRightsChecker.RegPrjSearchExprAsync(DataContext, _sysParmsCachingService,
                        UserId, context.CancellationToken);
            }

            // Only kinds 1, 2, 3 and 7 survive, so a link with KindDoc 4 is dropped from the
            // result. Union also removes duplicate rows.
            context.Source = (refLink.ModifyQueryInsidePaging(query => query
                            .Where(p => p.KindDoc == 7L &&
                                        DataContext.PrjRcs.Where(v => v.IsnPrj == p.IsnRefDoc).Any(searchExprPrj))
                            .Union(query.Where(p => p.KindDoc == 1L || p.KindDoc == 2L || p.KindDoc == 3L)
                                .Where(p => DataContext.DocRcs.Where(rc => rc.IsnDoc == p.IsnRefDoc).Any(searchExpr)))) as IQueryable<T>)!;
        }
    }
}
