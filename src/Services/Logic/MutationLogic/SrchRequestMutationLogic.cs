/*
 * Mutation logic for search requests (ISrchRequest) and their descriptions (ISrchReqDesc).
 * CheckRightsAsync resolves the owning request for either type. It checks system-query rights and,
 * for personal requests, checks that exactly one live user link exists and that it belongs to the
 * current user. ApplyPostLogicAsync acts only on deleted personal requests whose kind starts with
 * "wrep.". For those it deletes the report results and claims through a scoped save and queues the
 * result file paths with SrchRequestPathCleanerService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public class SrchRequestMutationLogic : BaseMutationLogic
    {
        public static readonly HashSet<Type> SupportedTypes = new HashSet<Type>
        {
            typeof(ISrchRequest),
            typeof(ISrchReqDesc)
        };

        public SrchRequestMutationLogic(IServiceProvider serviceProvider, IMiddlewareContext context) : base(serviceProvider, context) {}

        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (entityEntry.Entity is ISrchRequest srchRequest)
                await ProcessPersonalReportsDeletion(entityEntry, srchRequest, cancellationToken);
        }

        private async Task ProcessPersonalReportsDeletion(EntityEntry entityEntry, ISrchRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (entityEntry.State != EntityState.Deleted)
                return;

            // Only personal report requests (kind "wrep.", Personal not 0) have claims and results
            // removed here.
            if (!request.SrchKindName.StartsWith("wrep.") || request.Personal == 0)
                return;

            var claims = await DataContext.ReportClaims
                .Where(x => x.IsnRequest == request.IsnRequest)
                .AsNoTracking().ToListAsync(cancellationToken);

            if (!claims.Any())
                return;

            // Claims with a null IsnReportClaim give no key, so no results are looked up for them.
            // Those claims are still deleted further down.
            var claimIds = claims.Select(c => c.IsnReportClaim).Where(id => id.HasValue).Select(id => id.Value).ToArray();
            var results = await DataContext.ReportResults
                .Where(x => claimIds.Contains(x.IsnReportClaim.Value))
                .AsNoTracking().ToListAsync(cancellationToken);

            if (results.Any())
            {
                // Each claim id is paired with its result's FilePath before the result rows are
                // deleted.
                List<(long, string)> values = results.Select(x => (x.IsnReportClaim.Value, x.FilePath)).ToList();
                // Results are deleted before the claims they reference.
                await DeleteChildrenEntitiesAsync(results, cancellationToken);
                var service = ServiceProvider.GetRequiredService<SrchRequestPathCleanerService>();
                service.AddPathForDeletion(values);
            }

            await DeleteChildrenEntitiesAsync(claims, cancellationToken);
        }

        private async Task DeleteChildrenEntitiesAsync<T>(IEnumerable<T> entities, CancellationToken cancellationToken = default(CancellationToken)) where T : class
        {
            if (!entities.Any())
                return;

            // Deletions are marked on an IDataContext taken from the scoped provider passed to the
            // callback, not on DataContext. This matters because the rows were loaded with
            // AsNoTracking and so are not tracked by DataContext.
            await SaveScopedChangesAsync(provider =>
            {
                var context = provider.GetRequiredService<IDataContext>();
                foreach (var entity in entities)
                    context.SetDeletedState(entity);
                return Task.CompletedTask;
            }, null, cancellationToken);
        }

        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
        {
            var srchRequest = await GetSrchRequestAsync(entityEntry, cancellationToken);
            if (srchRequest == null)
                throw new ArgumentNullException(nameof(srchRequest));

            var srchRequestEntry = DataContext.Entry(srchRequest);

            // Rights apply if the request is a system one (Personal 0) either now or originally,
            // so switching Personal in either direction needs them. For example, original 1 and
            // current 0 runs the check.
            if (srchRequest.Personal == 0 || Convert.ToInt64(srchRequestEntry.OriginalValues["Personal"]) == 0)
            {
                // Report kinds ("wrep.") with UtilityKind 1, in either the current or the original
                // values, need the SrchGroup technical right. Any other system request needs
                // MakeSystemQuery.
                if ((srchRequest.SrchKindName.StartsWith("wrep.") || ((string)srchRequestEntry.OriginalValues["SrchKindName"]).StartsWith("wrep.")) &&
                (srchRequest.UtilityKind == 1 || Convert.ToInt64(srchRequestEntry.OriginalValues["UtilityKind"]) == 1))
                {
                    if (!User.HasTechRight(TechRightDelo.SrchGroup))
                        throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", TechRightNames.SrchGroup);
                }
                else if (!User.HasDeloRight(AbsoluteRightDelo.MakeSystemQuery))
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", AbsoluteRightNames.MakeSystemQuery);
            }

            if (!entityEntry.State.HasAnyChange())
                return;

            // Ownership is judged from the original Personal value, so a request made personal in
            // this very change skips these checks.
            if (Convert.ToInt64(srchRequestEntry.OriginalValues["Personal"]) == 1)
            {
                // User links that are being deleted in the same save are ignored. For example, two
                // links with one being deleted pass, provided the remaining link is UserId's.
                var userRequests = (await DataContextHelper.GetCollectionAsync(srchRequest, p => p.UserRequests, cancellationToken))
                    .Where(p => DataContext.Entry(p).State != EntityState.Deleted).ToList();

                if (userRequests.Count > 1)
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("SRCH_REQUEST_USER_LIMIT_ERROR");

                if (userRequests.Count == 0)
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>("SRCH_REQUEST_USER_EMPTY_ERROR");

                if (userRequests.First().IsnUser != UserId)
                    throw ErrorHelper.CommonBusinessError<BusinessLogicException>(entityEntry.State == EntityState.Added ? "SRCH_REQUEST_ADD_OTHER_USER_ERROR" : "SRCH_REQUEST_MODIFY_DELETE_OTHER_USER_ERROR");
            }
        }

        private async Task<ISrchRequest> GetSrchRequestAsync(EntityEntry entityEntry, CancellationToken cancellationToken)
        {
            switch (entityEntry.Entity)
            {
                case ISrchRequest srchRequest:
                    return srchRequest;
                case ISrchReqDesc srchReqDesc:
                    // A description resolves to its parent request through the SrchRequest
                    // reference. If that result is null, CheckRightsAsync throws
                    // ArgumentNullException.
                    return await DataContextHelper.GetEntityFromReferenceAsync(srchReqDesc, p => p.SrchRequest, cancellationToken);
                default:
                    throw new InvalidOperationException(nameof(entityEntry.Entity));
            }
        }
    }
}
