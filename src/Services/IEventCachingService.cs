/*
 * Returns event feed entries asynchronously. It takes a long start value and an int count, and can
 * be cancelled.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Services
{
    public interface IEventCachingService
    {
        Task<IEnumerable<IEvntFeed>> GetAsync(long from, int count, CancellationToken cancellationToken = default);
    }
}
