/*
 * Mutation logic for search views (ISrchView) and their descriptions (ISrchViewDesc).
 * ApplyPreLogicAsync stores the owning view and that view's tracked state in fields.
 * CheckRightsAsync and ApplyPostLogicAsync read those fields, so ApplyPreLogicAsync must run first
 * for the same entry. System views (Personal 0) and changes to Personal are rejected. Personal
 * views must have exactly one user link, which must be the current user's when rights are
 * verified.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public class SrchViewMutationLogic : BaseMutationLogic
    {
        protected ISrchView SrchView;
        protected EntityState SrchViewState;
        public static readonly HashSet<Type> SupportedTypes = new HashSet<Type>()
        {
            typeof(ISrchView),
            typeof(ISrchViewDesc)
        };

        public SrchViewMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
        {
        }

        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (entityEntry.Entity is ISrchView srchView)
            {
                SrchView = srchView;
            }
            else if (entityEntry.Entity is ISrchViewDesc srchViewDesc)
            {
                var srchViewRef = await DataContextHelper.GetEntityFromReferenceAsync(srchViewDesc, x => x.SrchView, cancellationToken);
                SrchView = srchViewRef;
            }

            // This is the state of the view, not of the entry, so a description entry can tell
            // whether its parent view is also changing.
            SrchViewState = DataContext.Entry(SrchView).State;
        }

        private async Task CheckUserViewListAsync(string userError, CancellationToken cancellationToken = default(CancellationToken))
        {
            var userViews = await DataContextHelper.GetCollectionAsync(SrchView, p => p.UserViews, cancellationToken);

            // More than one link throws here, before SingleOrDefault is reached. Zero links make
            // SingleOrDefault return null, which gives the no-users error.
            if (userViews.Count() > 1)
                throw new InvalidOperationException(SystemErrors.SRCH_VIEW_MULTIPLE_USERS);

            var userView = userViews.SingleOrDefault();
            if (userView == null)
                throw new InvalidOperationException(SystemErrors.SRCH_VIEW_NO_USERS);

            // The owner comparison is skipped only when GetVerifyRights returns false.
            if ((Context.GetVerifyRights() != false) && userView.IsnUser != UserId)
                throw new InvalidOperationException(userError);
        }

        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Descriptions of a view that has a pending change return here and leave the checks to
            // the view's own entry.
            if (entityEntry.Entity is ISrchViewDesc && SrchViewState.HasAnyChange())
                return;

            if (entityEntry.Entity is ISrchView && entityEntry.State.IsUpdateOrDelete() && SrchView.Personal == 1)
                await CheckUserViewListAsync(SystemErrors.SRCH_VIEW_MODIFY_INVALID_USER, cancellationToken);

            // Every entry reaching this line throws if the view is a system view, or if it is an
            // ISrchView whose Personal field changed.
            if (SrchView.Personal == 0 || (entityEntry.Entity is ISrchView && entityEntry.AnyFieldsChanged(nameof(ISrchView.Personal))))
                throw new InvalidOperationException(SystemErrors.SRCH_VIEW_SYSTEM_CHANGE);
        }

        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Added or updated personal views get the single-owner check again after the change,
            // with a different error text from the one used in the rights step.
            if (entityEntry.Entity is ISrchView && entityEntry.State.IsAddOrUpdate() && SrchView.Personal == 1)
                await CheckUserViewListAsync(SystemErrors.SRCH_VIEW_INVALID_USER, cancellationToken);
        }
    }
}
