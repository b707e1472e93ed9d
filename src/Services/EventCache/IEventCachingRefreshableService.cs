/*
 * Internal contract with one cancellable asynchronous method for caching events from the database.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.EventCache
{
    internal interface IEventCachingRefreshableService
    {
        Task CacheEventsFromDbAsync(CancellationToken cancellationToken = default);
    }
}
