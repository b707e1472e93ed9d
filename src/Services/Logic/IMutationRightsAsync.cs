/*
 * Rights check for one tracked EntityEntry in the middleware context; it returns a plain Task with
 * no result.
 */
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic
{
    public interface IMutationRightsAsync
    {
        Task CheckAsync(IMiddlewareContext context, EntityEntry entityEntry, CancellationToken cancellationToken = default);
    }

}
