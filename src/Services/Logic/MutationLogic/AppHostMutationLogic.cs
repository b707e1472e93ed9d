/*
 * Mutation logic for host entries that enforces only access: every change needs the absolute Admin
 * right, or a localized TASK_0 business error is thrown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    /// <summary>
    /// Логика мутаций для <see cref="IHost"/>.
    /// </summary>
    public class AppHostMutationLogic : BaseMutationLogic
    {
        public AppHostMutationLogic(IServiceProvider provider, IMiddlewareContext context)
            : base(provider, context)
        {
        }

        protected override Task CheckRightsAsync(EntityEntry entityEntry,
            CancellationToken cancellationToken = default)
        {
            if (!User.HasDeloRight(AbsoluteRightDelo.Admin))
            {
                throw BusinessErrorLoc<BusinessLogicException>("TASK_0");
            }

            // No further check exists, so an already completed task is returned.
            return Task.CompletedTask;
        }
    }
}
