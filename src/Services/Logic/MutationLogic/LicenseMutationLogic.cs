/*
 * Restricts changes to license-limit records to users who hold both the absolute Admin right and
 * the SystemParms technical right. The check runs for every entry that reaches it, whatever its
 * state, and throws a business error for the first missing right.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    /// <summary>
    /// Логика обработки ограничений по кол-ву лицензий.
    /// </summary>
    public class LicenseMutationLogic : BaseMutationLogic
    {
        public LicenseMutationLogic(IServiceProvider serviceProvider, IMiddlewareContext context)
            : base(serviceProvider, context)
        { }

        /// <summary>
        /// Admin is tested first, so a user lacking both rights gets the Admin error. The checks
        /// are synchronous, so a completed task is returned.
        /// </summary>
        protected override Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
        {
            if (!User.HasDeloRight(AbsoluteRightDelo.Admin))
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", Model.Localization.AbsoluteRightNames.Admin);

            if (!User.HasTechRight(TechRightDelo.SystemParms))
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>("NO_RIGHT", Model.Localization.TechRightNames.SystemParms);

            return Task.CompletedTask;
        }
    }
}
