/*
 * Mutation logic for process task competitor entities. Pre-logic throws the denied-access
 * exception when the entity has no ProcessTask assigned. The rights check does nothing, so an
 * entity passes only when its task reference is set.
 */
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public class ProcessTaskCompetitorMutationLogic : BaseMutationLogic
    {
        public ProcessTaskCompetitorMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
        {
        }

        protected override Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // A competitor with no task reference is refused, and the exception carries the
            // entity's type name.
            if (((IProcessTaskCompetitor)entityEntry.Entity).ProcessTask is null)
            {
                throw DeniedEntityAccessException(entityEntry.Entity.GetType().Name);
            }

            return Task.CompletedTask;
        }

        protected override Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // No rights are checked for this entity type.
            return Task.CompletedTask;
        }
    }
}
