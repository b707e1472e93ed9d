/*
 * Declares one asynchronous, cancellable operation, named for caching events from the database.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services
{
    internal interface IEventCachingRefreshableService
    {
        Task CacheEventsFromDbAsync(CancellationToken cancellationToken = default);
    }
}
