/*
 * Schedules the semaphore reload every 10 seconds, retrying 30 seconds after a failed run, with no
 * manual start.
 */
using System;
using Briraria.Platform.Host.Module.Daemons;

namespace Briraria.Delo.Platform.Storage.Services.Caching.Daemons;

public class ExtProtSemReloadOptions : DaemonOptions
{
    public ExtProtSemReloadOptions()
    {
        RunType = DaemonRunType.RepeatDelay;
        RepeatDelay = TimeSpan.FromSeconds(10);
        ErrorDelay = TimeSpan.FromSeconds(30);
        Manual = false;
    }
}
