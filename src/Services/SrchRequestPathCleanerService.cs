using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Settings.SchedRpt;
using Briraria.Platform.AppSettings;
using Briraria.Platform.Storage.Exceptions;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Briraria.Delo.Platform.Storage.Services;

public class SrchRequestPathCleanerService
{
    private readonly ILogger<SrchRequestPathCleanerService> _logger;
    private readonly IAppSettingsService _appSettingsService;
    private readonly IConfiguration _configuration;
    /// <summary>
    /// Entries persist across calls until RemoveAdded finishes; duplicates are kept and deleted
    /// attempts simply find no file.
    /// </summary>
    private readonly List<(long LibraryIsn, string FilePath)> _pathsToDelete = new();

    public SrchRequestPathCleanerService(
        ILogger<SrchRequestPathCleanerService> logger,
        IAppSettingsService appSettingsService,
        IConfiguration configuration)
    {
        _logger = logger;
        _appSettingsService = appSettingsService;
        _configuration = configuration;
    }

    /// <summary>
    /// Добавить путь к файлу для последующего удаления.
    /// </summary>
    public void AddPathForDeletion(long isn, string path)
    {
        if (string.IsNullOrEmpty(path))
            return;

        _pathsToDelete.Add((isn, path));
    }

    public void AddPathForDeletion(IEnumerable<(long libraryIsn, string filePath)> values)
    {
        if (values == null || !values.Any())
            return;

        foreach ((long libraryIsn, string filePath) in values)
        {
            if (string.IsNullOrEmpty(filePath))
                continue;

            _pathsToDelete.Add((libraryIsn, filePath));
        }
    }

    /// <summary>
    /// Удалить все файлы, добавленные через AddPathForDeletion.
    /// </summary>
    public async Task RemoveAdded(CancellationToken cancellationToken = default)
    {
        if (!_pathsToDelete.Any())
            return;

        // Settings are read only when something is queued, so an empty queue never raises the
        // config errors.
        var reportCfg = await _appSettingsService.GetAsync<ReportSchedulerCfg>("Default")
            ?? throw ErrorHelper.CommonBusinessError<BusinessLogicException>("REPORT_NO_BACKGROUND_WORKER_CONFIG");

        var libraryCfg = await _appSettingsService.GetAsync<SmbCfg>(reportCfg.UseSmb.InstanceId)
            ?? throw ErrorHelper.CommonBusinessError<BusinessLogicException>("LIBRARY_NO_CONFIG");

        // Deletion runs from the highest library isn to the lowest; equal isns keep insertion
        // order.
        var orderedPaths = _pathsToDelete
            .OrderByDescending(p => p.LibraryIsn)
            .Select(p => p.FilePath)
            .ToList();

        var baseVarDirPath = _configuration.GetValue<string>("Briraria:BaseVarDirPath");
        var storagePath = libraryCfg.StoragePath;
        var mountName = libraryCfg.MountName;
        var smbDirectory = reportCfg.UseSmb.Directory;
        var isLinux = OperatingSystem.IsLinux();

        foreach (var relativePath in orderedPaths)
        {
            // Cancellation stops further deletions, yet the whole queue is still cleared below, so
            // skipped files are never retried.
            if (cancellationToken.IsCancellationRequested) break;

            try
            {
                var fullPath = BuildFullPath(baseVarDirPath, storagePath, mountName, smbDirectory, relativePath, isLinux);
                if (File.Exists(fullPath))
                {
                    File.Delete(fullPath);
                }
            }
            catch (Exception ex)
            {
                // A failure on one file is logged with its relative path and the loop continues
                // with the next.
                _logger.LogWarning(ex, "Ошибка удаления файла {FilePath}", relativePath);
            }
        }

        // Cleared only after the settings loaded; if either config is missing the exception leaves
        // the queue intact.
        _pathsToDelete.Clear();
    }

    private static string BuildFullPath(
        string baseVarDirPath,
        string storagePath,
        string mountName,
        string smbDirectory,
        string relativePath,
        bool isLinux)
    {
        if (string.IsNullOrEmpty(relativePath))
            return string.Empty;

        // On Linux the share is reached under the mount point, e.g. base "/var", mount "smb",
        // directory "rep" gives "/var/smb/rep"; elsewhere the configured storage path is used
        // directly.
        var basePath = isLinux
            ? Path.Combine(baseVarDirPath, mountName, smbDirectory)
            : Path.Combine(storagePath, smbDirectory);

        // A rooted relativePath makes Path.Combine return it unchanged, ignoring basePath.
        return Path.Combine(basePath, relativePath);
    }
}
