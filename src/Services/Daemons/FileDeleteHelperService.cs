using System;
using System.Collections.Concurrent;
using System.IO;
using Microsoft.Extensions.Logging;

namespace Briraria.Delo.Platform.Storage.Services.Daemons
{
    /// <summary>
    /// The files and folders that could not be deleted when they were let go (a temporary file still
    /// held by another process): FileDeleteDaemon tries them again on each run.
    /// </summary>
    public class FileDeleteHelperService
    {
        private readonly ILogger<FileDeleteHelperService> _logger;

        public FileDeleteHelperService(ILogger<FileDeleteHelperService> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// What a queued path is and when it was queued.
        /// </summary>
        public class DeleteInfo
        {
            public bool IsDirectory { get; init; }

            public DateTime QueuedAt { get; init; } = DateTime.UtcNow;
        }

        /// <summary>
        /// The queued paths, each once.
        /// </summary>
        public ConcurrentDictionary<string, DeleteInfo> FilesToDelete { get; } = new ConcurrentDictionary<string, DeleteInfo>();

        /// <summary>
        /// Deletes the file now; when that fails it is queued for the daemon.
        /// </summary>
        public void DeleteOrQueueFile(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                var info = new DeleteInfo { IsDirectory = false };
                FilesToDelete.TryAdd(path, info);
                LogInformation(ex, $"Файл {path} не удалён сразу, он поставлен в очередь на удаление.", info);
            }
        }

        /// <summary>
        /// Queues a folder (with its contents) for the daemon.
        /// </summary>
        public void QueueDirectory(string path)
        {
            FilesToDelete.TryAdd(path, new DeleteInfo { IsDirectory = true });
        }

        public void LogInformation(Exception ex, string message, DeleteInfo deleteInfo)
        {
            _logger.LogInformation(ex, "{message} (в очереди с {queuedAt:O}, папка: {isDirectory})", message, deleteInfo?.QueuedAt, deleteInfo?.IsDirectory);
        }
    }
}
