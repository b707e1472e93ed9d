/*
 * Confirms that the report scheduler settings and the SMB settings they point to can be loaded,
 * and offers direct file size lookup and deletion. Each settings lookup throws a
 * BusinessLogicException carrying the given error text when nothing is stored.
 */
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Settings.SchedRpt;
using Briraria.Platform.AppSettings;
using Briraria.Platform.Settings.Abstractions;
using Briraria.Platform.Storage.Exceptions;

namespace Briraria.Delo.Platform.Storage.Services;

public class ReportStorageService : IReportStorageService
{
    private readonly IAppSettingsService _appSettings;

    public ReportStorageService(IAppSettingsService appSettings)
    {
        _appSettings = appSettings;
    }

    public async Task ValidateFileStorageAsync()
    {
        // The scheduler settings must load first, because the SMB lookup key is the instance id
        // they hold.
        var reportCfg = await GetConfigurationAsync<ReportSchedulerCfg>(BusinessErrors.REPORT_NO_BACKGROUND_WORKER_CONFIG);
        await GetConfigurationAsync<SmbCfg>(BusinessErrors.LIBRARY_NO_CONFIG, reportCfg.UseSmb.InstanceId);
    }

    /// <summary>
    /// FileInfo.Length throws if the path does not exist or is a directory.
    /// </summary>
    public long GetFileSize(string filePath)
    {
        var fileInfo = new FileInfo(filePath);
        return fileInfo.Length;
    }

    /// <summary>
    /// A null instance id reads the "Default" entry.
    /// </summary>
    private async Task<T> GetConfigurationAsync<T>(string errorMessage, string instanceId = null) where T : class, new()
    {
        T config = instanceId == null
            ? await _appSettings.GetAsync<T>("Default")
            : await _appSettings.GetAsync<T>(instanceId);
        if (config == null) throw new BusinessLogicException(errorMessage);
        return config;
    }

    public void DeleteIfExists(string filePath)
    {
        // Null, empty or absent paths return quietly instead of throwing.
        if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath)) return;

        File.Delete(filePath);
    }
}
