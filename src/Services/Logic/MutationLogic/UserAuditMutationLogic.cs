/*
 * Handles user audit events. Pre-logic stores the entity and, on add or update, requires a user
 * key that cannot change. The rights check lets a user add an event about themselves and sends
 * every other case to the audit security check. Post-logic fills in the key, author and time of
 * new events. It then checks the audited user and the audit fields. The author must be the current
 * user, so a new event cannot carry another user's name as its author.
 */
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System.Threading;
using System.Threading.Tasks;
using System;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Extensions;
using Microsoft.EntityFrameworkCore;
using Briraria.Platform.DbDateTime;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Model.Helpers;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public class UserAuditMutationLogic : BaseMutationLogic
    {
        protected IUserAudit UserAudit;

        public UserAuditMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
        {
        }

        protected override Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            UserAudit = (IUserAudit)entityEntry.Entity;

            if (entityEntry.State.IsAddOrUpdate())
            {
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IUserAudit, long>(UserAudit.IsnUser, nameof(UserAudit.IsnUser), 0);
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueNotChanged(entityEntry, nameof(UserAudit.IsnUser), false);
            }

            return Task.CompletedTask;
        }

        protected override Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // Only adding an event about oneself skips the check; updates, deletes and events
            // about other users all go through CheckAnotherUserRights.
            if ((entityEntry.State != Microsoft.EntityFrameworkCore.EntityState.Added) || (UserAudit.IsnUser != UserId))
            {
                DataContextHelper.UserAuditSecurity(UserAudit).CheckAnotherUserRights();
            }

            return Task.CompletedTask;
        }

        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            if (entityEntry.State == Microsoft.EntityFrameworkCore.EntityState.Added)
            {
                // New events always take their key from seq_user_audit, replacing any value sent.
                UserAudit.IsnEvent = await DataContextHelper.GetSeqAsync("seq_user_audit", cancellationToken);
                // A missing or zero author defaults to the current user, and any other author is
                // refused. Example: IsnWho null becomes UserId and passes, while IsnWho 42 with
                // UserId 7 throws.
                if (!UserAudit.IsnWho.HasValue || (UserAudit.IsnWho == 0)) UserAudit.IsnWho = UserId;
                if (UserAudit.IsnWho != UserId)
                {
                    throw new InvalidOperationException(Model.Localization.SystemErrors.USER_AUDIT_ANOTHER_USER_SAVE);
                }

                // Event time is overwritten from the database clock, so a new event cannot carry a
                // time chosen by the caller.
                UserAudit.EventDate = await DbDateTime.UtcNowAsync(cancellationToken);
            }

            // Deletes skip these validations and depend only on the rights check.
            if (entityEntry.State.IsAddOrUpdate())
            {
                // The audited user must exist; it is loaded through the UserUserCl reference, and
                // if none is found the save aborts.
                var userCl = await DataContextHelper.GetEntityFromReferenceAsync(UserAudit, p => p.UserUserCl, cancellationToken);
                if (userCl == null)
                {
                    throw new InvalidOperationException(SystemErrors.USER_AUDIT_USER_NOT_FOUND);
                }
                // Author, time and kind must be present and cannot change on update, so a stored
                // event keeps the values set when it was added.
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IUserAudit, long?>(UserAudit.IsnWho, nameof(UserAudit.IsnWho));
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueNotChanged(entityEntry, nameof(UserAudit.IsnWho), false);
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueRequired<IUserAudit, DateTime?>(UserAudit.EventDate, nameof(UserAudit.EventDate));
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueNotChanged(entityEntry, nameof(UserAudit.EventDate), false);
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueEnum(entityEntry, "EventKind");
                ValidationHelper<ResourceManagerWrapperDelo>.ValidateValueNotChanged(entityEntry, nameof(UserAudit.EventKind), false);
            }
        }
    }
}
