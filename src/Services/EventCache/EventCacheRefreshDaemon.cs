/*
 * Runs a background daemon that calls CacheEventsFromDbAsync on each run; its options set the
 * iterate run type, a one-second repeat delay, a ten-second delay after an error and no manual
 * start.
 */
using Briraria.Platform.Host.Module.Daemons;

namespace Briraria.Delo.Platform.Storage.Services.EventCache;

internal class EventCacheRefreshDaemon : Daemon
{
    private readonly IEventCachingRefreshableService _eventCachingService;
    public EventCacheRefreshDaemon(DaemonDependencies deps, EventCacheRefreshOptions options,
        IEventCachingRefreshableService eventCachingService)
        : base(deps, options)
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
        RunType = DaemonRunType.Iterate;
        RepeatDelay = TimeSpan.FromSeconds(1);
        ErrorDelay = TimeSpan.FromSeconds(10);
        Manual = false;
    }
}
