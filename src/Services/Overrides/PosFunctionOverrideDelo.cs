/*
 * Document-management version of the rubric-value hooks, in which neither the reverse logic nor
 * the after-check does anything.
 */
using Briraria.Delo.Platform.Storage.Model;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Overrides
{
    /// <summary>
    /// Поведение PosFunctionsOverride в делопроизводстве
    /// </summary>
    internal class PosFunctionOverrideDelo : IPosFunctionsOverride
    {
        /// <summary>
        /// Returns a completed task without touching the rubric value or the cancellation token.
        /// </summary>
        public Task ApplyLogicReverseAsync(IArRubricValue arRubricValue, CancellationToken cancellationToken = default)
        {
            return Task.CompletedTask;
        }

        public Task CheckAfterLogicAsync(IArRubricValue arRubricValue, CancellationToken cancellationToken = default)
        {
            return Task.CompletedTask;
        }
    }
}
