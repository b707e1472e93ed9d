/*
 * Handles mutations of a prolongation entity. The pre step keeps the entity and its
 * change-tracking state and loads the resolution it references. The reverse step uses that data,
 * so the pre step must run first. When the prolongation was being added and the context lacks the
 * skip-resolution-changing argument, the reverse step copies the prolongation's PlanDate onto the
 * resolution and saves. The rights check looks only at the base resolution rights.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public class ProlongationMutationLogic : BasePrjDocMutationLogic
    {
        private EntityState _originalState;
        private IProlongation _prolongation;

        public ProlongationMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
        {
        }

        /// <inheritdoc />
        protected override async Task ApplyPreLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            _prolongation = (IProlongation)entityEntry.Entity;
            // The state is captured here so the reverse step can decide on inserts only, without
            // reading the entry again.
            _originalState = entityEntry.State;
            Resolution = await DataContextHelper.GetEntityFromReferenceAsync(_prolongation, p => p.Resolution, cancellationToken, CacheUse.Normal);
            // Runs after Resolution is assigned on the line above.
            await InitResolutionRefsAsync(cancellationToken);
        }

        /// <inheritdoc />
        public override async Task ApplyLogicReverseAsync(CancellationToken cancellationToken = default)
        {
            // изменяем плановый срок согласно изменению продления 
            if (_originalState == EntityState.Added && !Context.ContainsKey<CustomArguments.CustomArgumentSkipResolutionChanging>())
            {
                // Makes sure the loaded resolution is tracked by the data context, so the PlanDate
                // assignment below is included in the following save.
                DataContext.EnsureTracked(Resolution);
                Resolution.PlanDate = _prolongation.PlanDate;
                await SaveChangesAsync(null, cancellationToken);
            }
        }

        /// <inheritdoc />
        protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            // никаких прав не возможно выставить продления -- только по доступностью резолюции
            await CheckBaseResolutionRightsAsync(cancellationToken);
        }
    }
}
