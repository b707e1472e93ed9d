/*
 * Handles rights and bookkeeping for user folders and for the access rows that grant users rights
 * on them. The rights check dispatches by entity type. Folder changes are judged by ownership and
 * by the current user's access row for the folder. Access row changes need the admin flag on the
 * user's own row for that folder. Post-logic stamps dates from the database clock and gives a new
 * folder an owner row if none exists. Every refusal raises TASK_0.
 */
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System.Threading;
using System.Threading.Tasks;
using System;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Platform.DbDateTime;
using System.Collections.Generic;
using System.Linq;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public class UfolderMutationLogic : BaseMutationLogic
    {
        /// <summary>
        /// Any supported entity that is not a folder is treated as an access row in
        /// CheckRightsAsync.
        /// </summary>
        public static readonly HashSet<Type> SupportedTypes = new HashSet<Type>(
        new Type[]
        {
                typeof(IUfolder),
                typeof(IUfolderAccess),
        });

        public UfolderMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context) { }

        private async Task CheckUfolderRightsAsync(EntityEntry entry, CancellationToken cancellationToken = default)
        {
            var ufolder = (IUfolder)entry.Entity;
            // A user may create only folders owned by themselves, whatever access rows they hold.
            if (entry.State == Microsoft.EntityFrameworkCore.EntityState.Added && ufolder.IsnUser != UserId)
            {
                throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
            }

            // Свои папки можно вставлять и удалять в любом случае
            if (ufolder.IsnUser == UserId && new[] { Microsoft.EntityFrameworkCore.EntityState.Added, Microsoft.EntityFrameworkCore.EntityState.Deleted }.Contains(entry.State))
            {
                return;
            }

            // В других случаях надо проверять права
            var ufolderAccess = await DataContextHelper.GetEntityAsync<IUfolderAccess>(cancellationToken, ("IsnUfolder", ufolder.IsnRefUfolder), ("IsnGrantee", UserId));
            // The access row is looked up by the folder's IsnRefUfolder and the current user.
            // Example: an owner updating their own folder passes the shortcut above only for add
            // or delete, so the update still needs a row with CanUpdate nonzero.
            if (ufolderAccess == null)
            {
                throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
            }
            if (entry.State == Microsoft.EntityFrameworkCore.EntityState.Modified && ufolderAccess.CanUpdate == 0)
            {
                throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
            }
            if (entry.State == Microsoft.EntityFrameworkCore.EntityState.Deleted && ufolderAccess.CanDelete == 0)
            {
                throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
            }
        }

        private async Task CheckUfolderAccessRightsAsync(EntityEntry entry, CancellationToken cancellationToken = default)
        {
            var ufolderAccess = (IUfolderAccess)entry.Entity;

            // Granting, changing or removing access needs the current user's own row for the same
            // folder with CanAdmin nonzero; a missing row is refused the same way.
            var ufolderAccessCheck = await DataContextHelper.GetEntityAsync<IUfolderAccess>(cancellationToken, ("IsnUfolder", ufolderAccess.IsnUfolder), ("IsnGrantee", UserId));
            if (ufolderAccessCheck == null || ufolderAccessCheck.CanAdmin == 0)
            {
                throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
            }
        }

        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            if (entityEntry.Entity is IUfolder)
            {
                await CheckUfolderRightsAsync(entityEntry, cancellationToken);
            }
            else
            {
                await CheckUfolderAccessRightsAsync(entityEntry, cancellationToken);
            }
        }

        protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            if (entityEntry.Entity is IUfolder ufolder)
            {
                if (entityEntry.State == Microsoft.EntityFrameworkCore.EntityState.Added)
                {
                    // Creation date comes from the database clock, overriding any value the caller
                    // sent.
                    ufolder.CreateDate = await DbDateTime.UtcNowAsync(cancellationToken);
                    // The owner holds every right of a new folder, unless the save sends its row.
                    if (await DataContextHelper.GetEntityAsync<IUfolderAccess>(cancellationToken, ("IsnUfolder", ufolder.IsnRefUfolder), ("IsnGrantee", ufolder.IsnUser)) == null)
                    {
                        // The owner row is created in the current data context and marked Added,
                        // with all three rights set to 1.
                        var ownerAccess = (IUfolderAccess)DataContext.Create(typeof(IUfolderAccess));
                        ownerAccess.IsnUfolder = ufolder.IsnRefUfolder;
                        ownerAccess.IsnGrantee = ufolder.IsnUser;
                        ownerAccess.CanUpdate = ownerAccess.CanDelete = ownerAccess.CanAdmin = 1;
                        DataContext.SetAddedState(ownerAccess);
                    }
                }
                else if (entityEntry.State == Microsoft.EntityFrameworkCore.EntityState.Modified)
                {
                    // Only updates refresh EditDate; deletes leave both dates untouched.
                    ufolder.EditDate = await DbDateTime.UtcNowAsync(cancellationToken);
                }
            }
        }
    }
}
