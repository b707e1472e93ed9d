/*
 * Pre-logic hook taking the middleware context and one tracked EntityEntry, cancellable; same
 * signature as IMutationPostLogic.
 */
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic
{
    public interface IMutationPreLogic
    {
        Task ApplyAsync(IMiddlewareContext context, EntityEntry entityEntry, CancellationToken cancellationToken = default);
    }

}
