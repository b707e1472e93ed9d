/*
 * Checks the user's rights before a project folder item is added, changed or deleted. It loads the
 * owning project card from the entity's PrjRc reference and then asks that card's security service
 * for the permission that matches the entry state.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public class PrjFolderItemMutationLogic : BasePrjMutationLogic
    {
        public PrjFolderItemMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
        {
        }

        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            var entity = (IPrjFolderItem)entityEntry.Entity;
            await InitPrjRcFromReferenceAsync("PrjRc", entity, cancellationToken);

            // Adding or updating needs the exec-project right, while deletion needs only read
            // access. Both failures raise OTHER_66, and entries in any other state pass without a
            // check.
            if (entityEntry.State.IsAddOrUpdate())
            {
                if (!await PrjRcSecurityService.CanExecProjectAsync(cancellationToken))
                {
                    throw BusinessErrorLoc<BusinessLogicException>("OTHER_66");
                }
            }
            else if (entityEntry.State == EntityState.Deleted)
            {
                if (!await PrjRcSecurityService.CanReadAsync(cancellationToken))
                {
                    throw BusinessErrorLoc<BusinessLogicException>("OTHER_66");
                }
            }
        }
    }
}
