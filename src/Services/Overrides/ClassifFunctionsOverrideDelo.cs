/*
 * Document-management rules for classifier rights checks: the stop-list check accepts every call,
 * and the system-parameters check rejects changes from users without the matching technical right.
 */
using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Helpers.Rights;
using Briraria.Delo.Platform.Storage.Middlewares;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage.Middleware;
using System.Threading.Tasks;

using static Briraria.Delo.Platform.Storage.Extensions.MiddlewareContextExtensions;
using static Briraria.Delo.Platform.Storage.Extensions.UserExtensions;

namespace Briraria.Delo.Platform.Storage.Services.Overrides
{
    public class ClassifFunctionsOverrideDelo : IClassifFunctionsOverride
    {
        /// <inheritdoc />
        public virtual async Task PassStopListCheckRightsAsync(IPassStopList passStopList, IMiddlewareContext context)
        {
            // ничего не делаем
            await Task.CompletedTask;
        }

        /// <summary>
        /// Throws only when at least one change flag is set and the current user lacks the
        /// SystemParms technical right; with both flags false the call passes even without that
        /// right, and a user holding the right always passes.
        /// </summary>
        public virtual Task SysParmsCheckRightsAsync(IUserParms sysParms, bool sysChanges, bool authChanges, IMiddlewareContext context)
        {
            if (!context.GetDeloContext().User.HasTechRight(TechRightDelo.SystemParms) && (sysChanges || authChanges))
            {
                throw ErrorHelper.CommonBusinessError<BusinessLogicException>(
                        "CLASSIF_NO_RIGHT", TechRightNames.SystemParms);
            }
            return Task.CompletedTask;
        }
    }
}
