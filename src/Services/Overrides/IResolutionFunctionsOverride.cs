/*
 * Answers a yes/no question asynchronously about an IResolution against its original, in the
 * middleware context.
 */
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Middleware;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Overrides
{
    public interface IResolutionFunctionsOverride
    {
        Task<bool> AuthorsInCBTechListAsync(IResolution resolution, IResolution originalResolution, IMiddlewareContext context);
    }
}
