/*
 * A resolution override whose author check always reports false, completing synchronously through
 * Task.FromResult.
 */
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Overrides;

internal class ResolutionFunctionsOverrideDelo : IResolutionFunctionsOverride
{
    public Task<bool> AuthorsInCBTechListAsync(IResolution resolution,
        IResolution? originalResolution, IMiddlewareContext context)
    {
        return Task.FromResult(false);
    }
}
