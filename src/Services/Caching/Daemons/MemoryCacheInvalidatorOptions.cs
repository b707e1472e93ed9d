/*
 * Schedules feed polling with a first delay of 1 second and a 10 second delay after errors;
 * ExecuteAsync replaces RepeatDelay at each run.
 */
using System;
using Briraria.Platform.Host.Module.Daemons;

namespace Briraria.Delo.Platform.Storage.Services.Caching.Daemons;

public class MemoryCacheInvalidatorOptions : DaemonOptions
{
    public MemoryCacheInvalidatorOptions()
    {
        RunType = DaemonRunType.RepeatDelay;
        RepeatDelay = TimeSpan.FromSeconds(1);
        ErrorDelay = TimeSpan.FromSeconds(10);
        Manual = false;
    }
}
