/*
 * Narrows queries on registration cards, and on rows joined to cards, to what the current user may
 * read. The filter on cards is chosen in three steps: by default the card read view for the user;
 * for card queries the visitor flags, the expression of links visited in the session, when the
 * helper has one; and in a "FromRc." view mode, no filter at all. Row queries are joined to the
 * filtered cards by their card key. After a card query has run, ApplyReverseAsync records the
 * cards that were read, so later link queries in the session can start from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.Storage.Extensions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers
{
    /// <summary>
    /// Keeps the registration cards, and the rows of cards, that the user may read: those of the
    /// card read view, or, for a card asked for by key, those reached through the links followed in
    /// this session.
    /// </summary>
    public class DocRcQueryRightsChecker : BaseQueryRightsChecker
    {
        /// <summary>
        /// Any query whose element type is outside this set reaches the throwing default arm below.
        /// </summary>
        public static readonly HashSet<Type> SupportedTypes = new HashSet<Type>
        {
            typeof(IDocRc),
            typeof(IRefSend),
            typeof(IDocExe),
            typeof(IRefRubric),
            typeof(IDocSign),
            typeof(IDocWho),
            typeof(IArRcValue),
        };

        private readonly RefLinkVisitedNodesHelperService _visitedNodesHelper;

        public DocRcQueryRightsChecker(IServiceProvider serviceProvider, User user)
            : base(serviceProvider, user)
        {
            _visitedNodesHelper = serviceProvider.GetRequiredService<RefLinkVisitedNodesHelperService>();
        }

        protected override bool SkipCheckRightsForMutation => true;

        protected override Task AddRightsCheckInnerAsync<T>(QueryContext<T> context)
        {
            // Rows loaded through their card were checked with the card.
            if (context.IsLinked<IDocRc>())
                return Task.CompletedTask;

            // Default rule: a card passes only if the read view has a row pairing it with the
            // current user.
            Expression<Func<IDocRc, bool>> searchExpr = p => DataContext.DocRcReadViews
                .Any(v => v.IsnLclassif == UserId && v.IsnDoc == p.IsnDoc);

            // The visitor inspects the query as written. The visited-nodes filter replaces the
            // default only when the visitor sets CheckVisitedNodes and the helper returns an
            // expression; otherwise the read view stays.
            var docRcVisitor = new DocRcQueryVisitedNodesVisitor();
            docRcVisitor.Visit(context.Source.Expression);
            if (docRcVisitor.CheckVisitedNodes && _visitedNodesHelper.DocRcQueryAndVisitedNodes(UserId) is { } visitedNodesExpr)
            {
                searchExpr = visitedNodesExpr;
            }

            // This check comes last so that it overrides both earlier choices. For example, a
            // VcMode of "FromRc.Card", in any case, lets every card through.
            if (context.GetDeloContext().ViewContext.VcMode.StartsWith("FromRc.", StringComparison.OrdinalIgnoreCase))
            {
                searchExpr = p => true;
            }

            // Built after searchExpr is final, so the row joins below use the same rule as the
            // card query. Each row type joins on its own card key: IsnRefDoc, IsnDoc or IsnRc.
            var docRcs = DataContext.DocRcs.Where(searchExpr);
            context.Source = context.Source switch
            {
                IQueryable<IDocRc> q => q.ModifyQueryInsidePaging(rc => rc.Where(searchExpr)) as IQueryable<T>,
                IQueryable<IRefSend> q => q.ModifyQueryInsidePaging(r => r.Join(docRcs, r => r.IsnRefDoc, v => v.IsnDoc, (r, v) => r)) as IQueryable<T>,
                IQueryable<IDocExe> q => q.ModifyQueryInsidePaging(r => r.Join(docRcs, r => r.IsnDoc, v => v.IsnDoc, (r, v) => r)) as IQueryable<T>,
                IQueryable<IRefRubric> q => q.ModifyQueryInsidePaging(r => r.Join(docRcs, r => r.IsnRefDoc, v => v.IsnDoc, (r, v) => r)) as IQueryable<T>,
                IQueryable<IDocSign> q => q.ModifyQueryInsidePaging(r => r.Join(docRcs, r => r.IsnDoc, v => v.IsnDoc, (r, v) => r)) as IQueryable<T>,
                IQueryable<IDocWho> q => q.ModifyQueryInsidePaging(r => r.Join(docRcs, r => r.IsnDoc, v => v.IsnDoc, (r, v) => r)) as IQueryable<T>,
                IQueryable<IArRcValue> q => q.ModifyQueryInsidePaging(r => r.Join(docRcs, r => r.IsnRc, v => v.IsnDoc, (r, v) => r)) as IQueryable<T>,
                _ => throw WrongTypeException<T>(nameof(AddRightsCheckInnerAsync)),
            };
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs for every supported type, but only card queries add to the visited-nodes cache; row
        /// queries leave it unchanged.
        /// </summary>
        public override Task ApplyReverseAsync<T>(QueryContext<T> context)
        {
            // Cards that were read become the start of the links the user may follow next.
            if (context.Source is IQueryable<IDocRc>)
            {
                _visitedNodesHelper.AddToCache(context);
            }
            return Task.CompletedTask;
        }
    }
}
