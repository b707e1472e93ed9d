/*
 * Every SSTU hook here returns an already completed task and ignores its arguments and
 * cancellation token. Callers that await them go on at once, and nothing is defaulted, saved,
 * remembered or checked.
 */
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Services.Overrides;

internal class SstuFunctionsOverrideDelo : ISstuFunctionsOverride
{
    /// <summary>
    /// Leaves arRubricValue untouched, so no default values are assigned to it.
    /// </summary>
    public Task DefaultSSTUValuesAsync(IArRubricValue arRubricValue, CancellationToken cancellationToken = default)
    {
        return Task.CompletedTask;
    }
    
    public Task SaveSstuAsync(IResolution resolution,
        CancellationToken cancellationToken = default)
    {
        return Task.CompletedTask;
    }

    public Task RememberSstuAsync(IResolution resolution, CancellationToken cancellationToken = default)
    {
        return Task.CompletedTask;
    }

    public Task ApplyLogicAsync(IArRubricValue arRubricValue, CancellationToken cancellationToken = default)
    {
        return Task.CompletedTask;
    }

    public Task ApplyLogicAfterAsync(IArRubricValue arRubricValue, CancellationToken cancellationToken = default)
    {
        return Task.CompletedTask;
    }

    public Task CheckAfterLogicAsync(IArRubricValue arRubricValue, CancellationToken cancellationToken = default)
    {
        return Task.CompletedTask;
    }
}
