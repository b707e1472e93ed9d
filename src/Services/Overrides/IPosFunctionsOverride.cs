/*
 * Two optional hooks on an IArRubricValue. Both default to a completed task, so implementers
 * override only what they need.
 */
using System.Threading;
using System.Threading.Tasks;

using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Services.Overrides
{
    public interface IPosFunctionsOverride
    {
        Task ApplyLogicReverseAsync(IArRubricValue arRubricValue, CancellationToken cancellationToken = default)
            => Task.CompletedTask;

        Task CheckAfterLogicAsync(IArRubricValue arRubricValue, CancellationToken cancellationToken = default) => Task.CompletedTask;
    }
}
