/*
 * Serves event-feed records by Isl from a static in-memory EventCache, falling back to the
 * database when the cache cannot supply the requested fragment. CacheEventsFromDbAsync fills the
 * cache in ascending frames of 1000. Its first load covers at most the newest 300000 events, and
 * later calls resume after the highest Isl this instance cached. GetAsync rejects requests above
 * 10000 events before GetEventsAsync tries the cache and otherwise pages through the database.
 * Each database pass runs in its own DI scope created by InContextAsync.
 */
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.EventCache
{
    /// <summary>
    /// Реализация сервиса кеширования событий
    /// </summary>
    internal class EventCachingService : IEventCachingService, IEventCachingRefreshableService
    {
        private static readonly int _cachePageCount = 300;
        private static readonly int _cachePageSize = 1000;

        /// <summary>
        /// Static, so the cached pages are shared by every instance, while _maxCachedIsl is tracked
        /// per instance.
        /// </summary>
        private static readonly EventCache _cache = new EventCache(_cachePageCount, _cachePageSize);

        private readonly IServiceScopeFactory _scopeFactory;

        private readonly ILogger<EventCachingService> _logger;

        private readonly int _frameSize;
        private readonly int _maxRequestedEventCount;

        /// <summary>
        /// Highest Isl this instance has added to the cache. Zero means nothing has been loaded
        /// yet, which triggers the initial window lookup.
        /// </summary>
        private long _maxCachedIsl;

        public EventCachingService(IServiceScopeFactory scopeFactory, 
            ILogger<EventCachingService> logger)
        {
            _scopeFactory = scopeFactory;
            _logger = logger;

            _frameSize = 1000; // размер фрейма в рамках одной итерации загрузки данных
            _maxRequestedEventCount = 10000; // Максимальное количество одновременно запрашиваемых событий
        }

        /// <inheritdoc/>
        public async Task<IEnumerable<IEvntFeed>> GetAsync(long from, int count, 
            CancellationToken cancellationToken = default)
        {
            // A count equal to the limit is allowed. A count of 10001 throws ArgumentException
            // with the limit in the message.
            if(count > _maxRequestedEventCount)
            {
                throw new ArgumentException(string.Format(SystemErrors.EVENT_CACHE_MAX_COUNT_EXCEEDED, _maxRequestedEventCount));
            }

            return await GetEventsAsync(from, count, cancellationToken);
        }

        public async Task CacheEventsFromDbAsync(CancellationToken cancellationToken = default)
        {
            List<IEvntFeed> result;
            int cachedCount = 0;
            await InContextAsync(async context =>
            {
                long loadFrom = _maxCachedIsl;
                if(_maxCachedIsl == 0)
                {
                    // Skipping the newest 300 × 1000 = 300000 events gives the Isl of the 300001st
                    // newest event. Loading strictly above it brings in the newest 300000. With
                    // fewer events, FirstOrDefaultAsync yields 0 and every event above 0 is
                    // loaded.
                    loadFrom = await context.EvntFeeds
                        .OrderByDescending(e => e.IslEvent!)
                        .Skip(_cachePageCount * _cachePageSize)
                        .Select(e => e.IslEvent!.Value)
                        .FirstOrDefaultAsync();
                }

                _logger.LogInformation("Загрузка событий из базы данных от Isl {loadFrom}", loadFrom);

                do
                {
                    result = await context.EvntFeeds
                        .AsNoTracking()
                        .Where(e => e.IslEvent > loadFrom)
                        .OrderBy(e => e.IslEvent)
                        .Take(_frameSize)
                        .ToListAsync(cancellationToken);
                    _cache.AddEvents(result);
                    if (result.Count > 0)
                    {
                        // Moving loadFrom to the frame's last Isl, together with the strict >
                        // filter, makes the next frame start after it without repeating it.
                        loadFrom = _maxCachedIsl = result.Last().IslEvent!.Value;
                    }
                    // A frame shorter than 1000 ends the loop. When the remaining events are an
                    // exact multiple of 1000, one extra empty query is made.
                    cachedCount += result.Count;
                } while (result.Count == _frameSize);
            });
            _logger.LogInformation("Загружено {cachedCount} событий, максимальный Isl - {maxCachedIsl}", cachedCount, _maxCachedIsl);
        }

        private async Task<IEnumerable<IEvntFeed>> GetEventsAsync(long from, int count, CancellationToken cancellationToken = default)
        {
            // On a hit the cached fragment is returned. On a miss the whole requested range is
            // read from the database starting at from.
            if(_cache.TryGetCacheFragment(from, count, out var cachedEvents))
            {
                _logger.LogInformation("Получение из кеша {count} событий начиная с Isl {from}", cachedEvents.Count, from);
                return cachedEvents.GetEvents();
            }

            _logger.LogInformation("Получение из базы данных {count} событий начиная с Isl {from}", count, from);

            List<IEvntFeed> eventsFromDb = new();

            await InContextAsync(async context =>
            {
                long loadFromIsl = from;
                List<IEvntFeed> eventFrame;
                
                // The loop stops once count events are gathered or a frame comes back short,
                // meaning no more events exist from that Isl onward.
                do
                {
                    eventFrame = await context.EvntFeeds
                    .AsNoTracking()
                    .Where(e => e.IslEvent >= loadFromIsl)
                    .OrderBy(e => e.IslEvent)
                    .Take(Math.Min(_frameSize, count - eventsFromDb.Count))
                    .ToListAsync(cancellationToken);
                    
                    eventsFromDb.AddRange(eventFrame);
                    if(eventFrame.Count > 0)
                    {
                        // This query uses >=, so the next frame starts at the last Isl + 1. Gaps
                        // in Isl values are skipped and are not counted toward count.
                        loadFromIsl = eventFrame.Last().IslEvent!.Value + 1;
                    }
                }
                while (eventsFromDb.Count < count && eventFrame.Count == _frameSize);
            });

            return eventsFromDb;
        }

        private async Task InContextAsync(Func<IDataContextCaching, Task> action)
        {
            // The scope and its context are disposed only after the awaited action completes, so
            // every query must be awaited inside the action.
            using var scope = _scopeFactory.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<IDataContextCaching>();
            await action(context);
        }
    }
}
