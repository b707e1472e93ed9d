/*
 * Runs the event cache refresh as a background daemon. Each execution passes its cancellation
 * token to the refreshable caching service, which loads newly added events from the database into
 * the shared cache. The options class sets the run type and the delays between runs.
 */
using Briraria.Platform.Host.Module.Daemons;

namespace Briraria.Delo.Platform.Storage.Services;

internal class EventCacheRefreshDaemon : Daemon
{
    private readonly IEventCachingRefreshableService _eventCachingService;

    public EventCacheRefreshDaemon(DaemonDependencies deps, EventCacheRefreshOptions options, IEventCachingRefreshableService eventCachingService) : base(deps, options)
    {
        _eventCachingService = eventCachingService;
    }

    protected override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await _eventCachingService.CacheEventsFromDbAsync(cancellationToken);
    }
}

public class EventCacheRefreshOptions : DaemonOptions
{
    public EventCacheRefreshOptions()
    {
        RunType = DaemonRunType.RepeatDelay;
        // Runs are spaced one second apart, which keeps the cache close to the database; after an
        // error the wait is ten seconds.
        RepeatDelay = TimeSpan.FromSeconds(1);
        ErrorDelay = TimeSpan.FromSeconds(10);
        Manual = false;
    }
}
