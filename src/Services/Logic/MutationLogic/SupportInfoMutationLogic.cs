/*
 * Checks changes to support info entities with one rule: the user must hold the SystemParms tech
 * right, or the save fails with a no-right error. Pre-logic and post-logic are not overridden, so
 * the base class behaviour applies to those steps.
 */
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System.Threading;
using System.Threading.Tasks;
using System;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public class SupportInfoMutationLogic : BaseMutationLogic
    {
        public SupportInfoMutationLogic(IServiceProvider provider, IMiddlewareContext context) : base(provider, context)
        {
        }

        /// <summary>
        /// The same right is required whatever the entry state, deletions included.
        /// </summary>
        protected override Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            if (!User.HasTechRight(TechRightDelo.SystemParms))
            {
                throw ErrorHelper.NoRight(TechRightNames.SystemParms);
            }

            return Task.CompletedTask;
        }
    }
}
