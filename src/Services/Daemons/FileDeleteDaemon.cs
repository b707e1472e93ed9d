/*
 * Deletes the files and directories queued in FileDeleteHelperService.FilesToDelete on each daemon
 * run. A path leaves the queue once it is deleted or found already absent. A path whose deletion
 * throws stays queued and is tried again on the next run. Exceptions are logged through the helper
 * service together with the entry's delete info.
 */
using Briraria.Platform.Host.Module.Daemons;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static Briraria.Delo.Platform.Storage.Services.Daemons.FileDeleteHelperService;

namespace Briraria.Delo.Platform.Storage.Services.Daemons
{
    public class FileDeleteDaemon : Daemon
    {
        private readonly FileDeleteHelperService _fileDeleteHelperService;

        public FileDeleteDaemon(DaemonDependencies deps, FileDeleteHelperService fileDeleteHelperService, FileDeleteOptions options)
            : base(deps, options)
        {
            _fileDeleteHelperService = fileDeleteHelperService;
        }

        /// <inheritdoc/>
        protected override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // ToList takes a snapshot first, so removing entries from FilesToDelete inside the
            // loop does not disturb the enumeration.
            foreach (var (path, deleteInfo) in _fileDeleteHelperService.FilesToDelete.ToList())
            {
                try
                {
                    if (deleteInfo.IsDirectory)
                    {
                        if (Directory.Exists(path))
                        {
                            // The recursive flag removes the directory together with everything
                            // inside it.
                            Directory.Delete(path, true);
                        }
                    }
                    else
                    {
                        if (File.Exists(path))
                        {
                            File.Delete(path);
                        }
                    }

                    _fileDeleteHelperService.FilesToDelete.TryRemove(path, out _);
                }
                catch (IOException ex)
                {
                    // An IOException is treated as the path being held by another process. The
                    // entry is not removed, so the next run retries it.
                    _fileDeleteHelperService.LogInformation(ex, $"Файл или папка {path} заняты другим процессом. Ожидание следующей попытки удаления.", deleteInfo);
                }
                catch (Exception ex)
                {
                    _fileDeleteHelperService.LogInformation(ex, "Ошибка сервиса удаления файлов. Path - " + path, deleteInfo);
                }
            }
            // All work is synchronous; the completed task is returned only after every queued path
            // has been tried.
            return Task.CompletedTask;
        }
    }
}
