/*
 * Optional hooks for IArRubricValue and IResolution steps. Every member defaults to a completed
 * task, so an implementer overrides only the steps it changes.
 */
using System.Threading;
using System.Threading.Tasks;

using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Services.Overrides
{
    public interface ISstuFunctionsOverride
    {
        /// <summary>
        /// Default interface bodies are reachable only through an ISstuFunctionsOverride reference,
        /// not through the implementing class type.
        /// </summary>
        Task DefaultSSTUValuesAsync(IArRubricValue arRubricValue, CancellationToken cancellationToken = default) => Task.CompletedTask;

        Task ApplyLogicAsync(IArRubricValue arRubricValue, CancellationToken cancellationToken = default) => Task.CompletedTask;

        Task ApplyLogicAfterAsync(IArRubricValue arRubricValue, CancellationToken cancellationToken = default) => Task.CompletedTask;

        Task CheckAfterLogicAsync(IArRubricValue arRubricValue, CancellationToken cancellationToken = default) => Task.CompletedTask;

        Task SaveSstuAsync(IResolution resolution, CancellationToken cancellationToken = default) => Task.CompletedTask;

        Task RememberSstuAsync(IResolution resolution, CancellationToken cancellationToken = default) => Task.CompletedTask;
    }
}
