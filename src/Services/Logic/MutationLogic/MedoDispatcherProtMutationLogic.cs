/*
 * Makes MEDO dispatcher protocol rows effectively read-only through this path: ApplyPreLogicAsync
 * rejects deletions, and CheckRightsAsync throws unconditionally, so any mutation that reaches the
 * rights check fails.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

using Briraria.Delo.Platform.Storage.Model.Localization;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public class MedoDispatcherProtMutationLogic : BaseMutationLogic
    {
        public MedoDispatcherProtMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
        {
        }


        protected override Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            if (entityEntry.State == EntityState.Deleted)
            {
                throw new InvalidOperationException(SystemErrors.MedoDispatcherProtDeleteError);
            }

            return Task.CompletedTask;
        }

        protected override Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // No user passes this check, whatever rights they hold.
            throw new InvalidOperationException(SystemErrors.MedoDispatcherProtVerifyRightsError);
        }
    }
}
