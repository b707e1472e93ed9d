/*
 * Follows the event feed and evicts in-memory cache entries for the changed rows. _maxIslEvent is
 * the cursor, the next IslEvent to read. The first run moves it past every existing event and
 * flushes the whole cache instead of replaying them. Later runs first check the feed. If the feed
 * is not working, the run flushes everything and waits 30 seconds. If it is working, the run reads
 * a batch of up to 1000 events from the cursor. Each event is mapped to a table interface and a
 * key, then removed through the caching-service invalidators and the table invalidators. The
 * cursor then moves past the batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Abstractions;
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.AppCache;
using Briraria.Platform.AppCache.Model;
using Briraria.Platform.Host.Module.Daemons;
using Briraria.Platform.Storage;
using LazyCache;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Services.Caching.Daemons;

public class MemoryCacheInvalidatorDaemon : Daemon
{
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly IAppCache _cache;
    private readonly IGlobalCacheInvalidator _globalCacheInvalidator;
    private readonly IEventCachingService _eventCachingService;


    /// <summary>
    /// Normal, feed-broken and full-batch delays between runs; ExecuteAsync picks one per run by
    /// setting Options.RepeatDelay.
    /// </summary>
    private static readonly TimeSpan _defaultFeedDelay = TimeSpan.FromMilliseconds(1000);
    private static readonly TimeSpan _inactiveFeedDelay = TimeSpan.FromMilliseconds(30000);
    private static readonly TimeSpan _overflowFeedDelay = TimeSpan.Zero;

    private const int _batchSize = 1000;

    private const long PubObjKind = 746;
    private const long FsFuncIdKind = 4;
    private const long FsFuncObjKind = 114;
    
    /// <summary>
    /// -1 means not yet initialised; otherwise this is the lowest IslEvent not yet handled.
    /// </summary>
    private long _maxIslEvent = -1;

    public MemoryCacheInvalidatorDaemon(
        DaemonDependencies deps,
        MemoryCacheInvalidatorOptions options,
        IServiceScopeFactory serviceScopeFactory,
        IAppCache cache,
        IGlobalCacheInvalidator globalCacheInvalidator,
        IEventCachingService eventCachingService
    ) : base(deps, options)
    {
        _serviceScopeFactory = serviceScopeFactory;
        _cache = cache;
        _globalCacheInvalidator = globalCacheInvalidator;
        _eventCachingService = eventCachingService;
    }

    protected override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        // Resets the delay at the start of every run, so a 30 second or zero delay chosen by the
        // previous run does not carry over.
        Options.RepeatDelay = _defaultFeedDelay;
        // A fresh scope per run gives the run its own data context and scoped services; they are
        // disposed when the run ends.
        using var scope = _serviceScopeFactory.CreateScope();
        var serviceProvider = scope.ServiceProvider;
        var db = serviceProvider.GetRequiredService<IDataContext>();

        var cachingServiceInvalidators = serviceProvider.GetServices<ICachingServiceInvalidator<IDataContext>>();
        var brirariaObjectCachingService = serviceProvider.GetRequiredService<BrirariaObjectCachingService>();
        var dbModelCachingService = serviceProvider.GetRequiredService<DbModelCachingService<IDataContext>>();
        
        var dataContextHelper = serviceProvider.GetRequiredService<DataContextHelperService>();
        
        var globalDeloCacheInvalidator = serviceProvider.GetService<IGlobalDeloCacheInvalidator>();
        var tableCacheInvalidators = serviceProvider.GetServices<ITableCacheInvalidator>();
        
        var brirariaObjects = await brirariaObjectCachingService.GetOrAddAsync(cancellationToken);
        var dbModel = await dbModelCachingService.GetOrAddAsync(cancellationToken);

        if (_maxIslEvent == -1)
        {
            // Empty feed table: the nullable maximum defaults to 0, so the cursor starts at 1.
            // With a maximum of 500 it starts at 501.
            _maxIslEvent = (await db.EvntFeeds.Select(p => p.IslEvent).MaxAsync(cancellationToken)).GetValueOrDefault() + 1;
            _globalCacheInvalidator.Invalidate<IDataContext, IDataContextCaching>();
            await (globalDeloCacheInvalidator?.InvalidateAsync("no_feeds") ?? Task.CompletedTask);
        }
        else
        {
            // A non-zero result flushes the whole cache on every run and leaves the cursor where
            // it is, until the check returns 0 again.
            if (await dataContextHelper.CheckFeedWorksAsync(cancellationToken) != 0)
            {
                Options.RepeatDelay = _inactiveFeedDelay;
                _globalCacheInvalidator.Invalidate<IDataContext, IDataContextCaching>();
                await (globalDeloCacheInvalidator?.InvalidateAsync("check_feed_works") ?? Task.CompletedTask);
            }
            else 
            {
                var evntFeeds = await _eventCachingService.GetAsync(_maxIslEvent, _batchSize, cancellationToken);
                if (!evntFeeds.IsNullOrEmpty())
                {
                    // One such event in the batch means per-row invalidation cannot be relied on,
                    // so the whole cache is flushed and the cursor skips the batch.
                    if (evntFeeds.Any(p => p.KindObject == PubObjKind &&
                                           p.Flags.Contains("MODE_WITHOUT_EVNT")))
                    {
                        _globalCacheInvalidator.Invalidate<IDataContext, IDataContextCaching>();
                        await (globalDeloCacheInvalidator?.InvalidateAsync("mode_without_evnt") ?? Task.CompletedTask);
                        _maxIslEvent = evntFeeds.Max(p => p.IslEvent).GetValueOrDefault() + 1;
                    }
                    else
                    {
                        foreach (var feed in evntFeeds)
                        {
                            var kindObject = feed.KindObject;
                            // Kind 4 is looked up as kind 114; events still of kind 746 after this
                            // have no per-row target and are skipped.
                            if (kindObject == FsFuncIdKind)
                                kindObject = FsFuncObjKind;
                            
                            if (kindObject == PubObjKind)
                                continue;

                            var brirariaObject = brirariaObjects.BrirariaObjectsById[kindObject];
                            var t = dbModel.GetTableInterfaceByName(brirariaObject.ObjectName);
                            var invalidatorId = t.Name;
                            object key;
                            // "ISN#123" gives the long key 123 for the table's interface. An
                            // ObjectId like "ISN#x1" fails to parse and the event is skipped. Any
                            // other ObjectId, or an empty string when it is null, is used as a
                            // string key.
                            if (feed.ObjectId != null && feed.ObjectId.StartsWith("ISN#"))
                            {
                                var isnStr = feed.ObjectId[4..];
                                if (!long.TryParse(isnStr, out var isn))
                                    continue;
                                invalidatorId = ReplaceInterface(invalidatorId, isnStr);
                                key = isn;
                            }
                            else
                            {
                                var keyStr = feed.ObjectId ?? string.Empty;
                                key = keyStr;
                            }
                            
                            Invalidate(cachingServiceInvalidators, _cache, invalidatorId, key);
                            
                            // Table invalidators receive a new entity with only its single primary
                            // key set; tables with composite or unknown keys skip this step.
                            if (tableCacheInvalidators.NullableAny() && dbModel.TryGetPrimaryKeys(t, out var keys) && keys.Count == 1)
                            {
                                var entity = db.Create(t);
                                entity[keys[0]] = key;
                                foreach (var tableCacheInvalidator in tableCacheInvalidators)
                                    await tableCacheInvalidator.InvalidateAsync(entity);
                            }
                        }

                        // A full batch suggests a backlog, so the next run starts with no delay.
                        if (evntFeeds.Count() == _batchSize)
                            Options.RepeatDelay = _overflowFeedDelay;

                        // The cursor moves only after the whole batch is processed, so if an event
                        // throws, the cursor is unchanged and the next run requests the same batch
                        // again.
                        _maxIslEvent = evntFeeds.Max(p => p.IslEvent).GetValueOrDefault() + 1;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Routes an IUserCl event with ISN -99 to IUserParms; every other pair returns the interface
    /// name unchanged.
    /// </summary>
    public static string ReplaceInterface(string interfaceName, string value)
    {
        if (interfaceName == nameof(IUserCl) && value == "-99")
            return nameof(IUserParms);
        
        return interfaceName;
    }

    /// <summary>
    /// Asks each invalidator whether it caches (interfaceName, value) and removes the key it
    /// reports; the value is a long for ISN events and a string otherwise.
    /// </summary>
    public static void Invalidate(IEnumerable<ICachingServiceInvalidator<IDataContext>> cachingServiceInvalidators, IAppCache cache, string interfaceName,
        object value)
    {
        foreach (var cachingServiceInvalidator in cachingServiceInvalidators)
        {
            string? cacheKey;
            if (cachingServiceInvalidator.TryGetCacheKey(interfaceName, value, out cacheKey))
                cache.Remove(cacheKey);
        }
    }
}
