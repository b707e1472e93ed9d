/*
 * Keeps an in-memory queue of event feed rows and serves range reads from it, falling back to the
 * database on a miss. CacheEventsFromDbAsync reads rows above the highest cached Isl in frames of
 * 1000 and appends them. It then trims the oldest entries beyond 300000. GetAsync caps a request
 * at 10000 events and tries TryLoadFromCache first. If that misses, GetEventsAsync pages the rows
 * straight from the database. Each database pass opens its own DI scope.
 */
using System.Collections.Concurrent;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Briraria.Delo.Platform.Storage.Services;

internal class EventCachingService : IEventCachingService, IEventCachingRefreshableService
{
    /// <summary>
    /// Static, so every instance shares this one queue, while _maxCachedIsl belongs to each
    /// instance. The refresh appends entries in ascending IslEvent order.
    /// </summary>
    private static readonly ConcurrentQueue<IEvntFeed> _cache = new();
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly ILogger<EventCachingService> _logger;
    private readonly int _frameSize;
    private readonly int _maxSize;
    private readonly int _eventsCountLimit;
    /// <summary>
    /// Highest IslEvent loaded so far. It starts at 0, so the first refresh reads every event with
    /// an Isl above zero.
    /// </summary>
    private long _maxCachedIsl;

    public EventCachingService(IServiceScopeFactory scopeFactory, ILogger<EventCachingService> logger)
    {
        _scopeFactory = scopeFactory;
        _logger = logger;
        _frameSize = 1000;
        _maxSize = 10000;
        _eventsCountLimit = 300000;
    }

    public async Task<IEnumerable<IEvntFeed>> GetAsync(long from, int count, CancellationToken cancellationToken = default)
    {
        // Only the upper bound is checked, and the check runs before any cache or database work.
        if (count > _maxSize)
        {
            throw new ArgumentException(string.Format(SystemErrors.EVENT_CACHE_MAX_COUNT_EXCEEDED, _maxSize));
        }

        return await GetEventsAsync(from, count, cancellationToken);
    }

    public async Task CacheEventsFromDbAsync(CancellationToken cancellationToken = default)
    {
        List<IEvntFeed> result;
        _logger.LogInformation("Загрузка событий из базы данных от Isl {maxCachedIsl}", _maxCachedIsl);

        int cachedCount = 0;
        await InContextAsync(async context =>
        {
            // Frames repeat until one comes back short. For example, 2500 new rows give frames of
            // 1000, 1000 and 500, and the loop stops after the third.
            do
            {
                result = await context.EvntFeeds.AsNoTracking()
                    .Where(e => e.IslEvent > _maxCachedIsl)
                    .OrderBy(e => e.IslEvent)
                    .Take(_frameSize)
                    .ToListAsync(cancellationToken);

                foreach (IEvntFeed eventFeed in result)
                {
                    _cache.Enqueue(eventFeed);
                }

                // Dropping from the front removes the lowest Isl values, so after each frame the
                // queue holds at most 300000 events.
                while (_cache.Count > _eventsCountLimit)
                {
                    _cache.TryDequeue(out _);
                }

                // An empty frame leaves the watermark unchanged, so the next refresh resumes from
                // the same point.
                if (result.Count != 0)
                {
                    _maxCachedIsl = result.Last().IslEvent!.Value;
                }

                cachedCount += result.Count;
            } while (result.Count == _frameSize);
        });

        _logger.LogInformation("Загружено {cachedCount} событий, максимальный Isl - {maxCachedIsl}", cachedCount, _maxCachedIsl);
    }

    private async Task<IEnumerable<IEvntFeed>> GetEventsAsync(long from, int count, CancellationToken cancellationToken = default)
    {
        if (TryLoadFromCache(from, count, out List<IEvntFeed> result))
        {
            return result;
        }

        _logger.LogInformation("Получение из базы данных {count} событий начиная с Isl {from}", count, from);
        List<IEvntFeed> eventsFromDb = new List<IEvntFeed>();
        await InContextAsync(async context =>
        {
            // Pages by moving the lower bound past the last Isl read. For example, count 2500
            // gives takes of 1000, 1000 and min(1000, 500) = 500, and the loop ends when the list
            // reaches 2500 or a frame comes back short.
            long loadFromIsl = from;
            List<IEvntFeed> partLoaded;
            do
            {
                partLoaded = await context.EvntFeeds.AsNoTracking()
                    .Where(e => e.IslEvent >= loadFromIsl)
                    .OrderBy(e => e.IslEvent)
                    .Take(Math.Min(_frameSize, count - eventsFromDb.Count))
                    .ToListAsync(cancellationToken);

                eventsFromDb.AddRange(partLoaded);
                if (partLoaded.Count != 0)
                {
                    loadFromIsl = partLoaded.Last().IslEvent!.Value + 1;
                }
            } while (eventsFromDb.Count < count && partLoaded.Count == _frameSize);
        });

        return eventsFromDb;
    }

    /// <summary>
    /// Scans the queue from its oldest entry. The first entry above from, met before any match,
    /// means from itself is not cached, so it reports a miss. Otherwise it collects up to count
    /// entries starting at the one equal to from.
    /// </summary>
    private bool TryLoadFromCache(long from, int count, out List<IEvntFeed> result)
    {
        bool loaded = false;
        result = new List<IEvntFeed>();
        foreach (IEvntFeed eventFeed in _cache)
        {
            if (!loaded && eventFeed.IslEvent > from)
            {
                return false;
            }

            if (eventFeed.IslEvent >= from)
            {
                result.Add(eventFeed);
                loaded = true;
                if (result.Count >= count)
                {
                    break;
                }
            }
        }

        if (loaded)
        {
            _logger.LogInformation("Получено {count} событий из кэша начиная с Isl {isl}", result.Count, from);
        }

        // If nothing matched but the queue is not empty, every cached Isl is below from. An empty
        // result then counts as a hit, and the database is not queried. An empty queue reports a
        // miss.
        return loaded || !_cache.IsEmpty;
    }

    /// <summary>
    /// Resolves a fresh IDataContextCaching from a new scope on each call and disposes the scope
    /// after the action completes, so every frame of one loop shares a single context.
    /// </summary>
    private async Task InContextAsync(Func<IDataContextCaching, Task> action)
    {
        using IServiceScope scope = _scopeFactory.CreateScope();
        IDataContextCaching context = scope.ServiceProvider.GetRequiredService<IDataContextCaching>();
        await action(context);
    }
}
