/*
 * Optional rights checks for IPassStopList and IUserParms changes. Both default to a completed
 * task, so implementers override only what they need.
 */
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Middleware;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Overrides
{
    public interface IClassifFunctionsOverride
    {
        Task PassStopListCheckRightsAsync(IPassStopList passStopList, IMiddlewareContext context) => Task.CompletedTask;

        /// <summary>
        /// sysChanges and authChanges arrive as separate flags alongside the IUserParms being
        /// checked.
        /// </summary>
        Task SysParmsCheckRightsAsync(IUserParms sysParms, bool sysChanges, bool authChanges, IMiddlewareContext context) => Task.CompletedTask;
    }
}
