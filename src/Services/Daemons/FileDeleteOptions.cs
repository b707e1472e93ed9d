/*
 * Makes the file-delete daemon run out of process, repeat every minute and start without manual
 * triggering.
 */
using Briraria.Platform.Host.Module.Daemons;
using System;
using static Briraria.Delo.Platform.Storage.Services.Daemons.FileDeleteHelperService;

namespace Briraria.Delo.Platform.Storage.Services.Daemons
{
    public class FileDeleteOptions : DaemonOptions
    {
        public FileDeleteOptions()
        {
            RunType = DaemonRunType.OutOfProc;
            RepeatDelay = TimeSpan.FromMinutes(1);
            Manual = false;
        }
    }
}
