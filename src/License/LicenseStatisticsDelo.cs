/*
 * Builds license usage statistics for the subsystems. Per-user counts for personal options come
 * from a cached options snapshot. Trial statistics combine those counts with the compliance
 * checker's last result. GetTrialLicenseStatisticsAsync calls GetOptionsUsageAsync, so trial rows
 * show counts only for personal options.
 */
using Briraria.Delo.Platform.Storage.Services.Caching;
using Briraria.Platform.Licensing.Abstractions;
using Briraria.Platform.Licensing.Extensions;
using Briraria.Platform.Licensing.Models;
using Briraria.Platform.Licensing.Services;

namespace Briraria.Delo.Platform.Storage.License;

public sealed class LicenseStatisticsDelo : LicenseStatisticsBase
{
    private readonly LicensedDeloOptionsCachingService _deloOptionsCachingService;
    private readonly ILicenseComplianceChecker _licenseComplianceChecker;

    public LicenseStatisticsDelo(ILicenseComplianceChecker licenseComplianceChecker,
        LicensedDeloOptionsCachingService deloOptionsCachingService)
        : base(licenseComplianceChecker)
    {
        _deloOptionsCachingService = deloOptionsCachingService;
        _licenseComplianceChecker = licenseComplianceChecker;
    }

    protected override async Task<Dictionary<string, int?>> GetOptionsUsageAsync(
        CancellationToken cancellationToken = default)
    {
        var deloOptions = await _deloOptionsCachingService.GetOrAddAsync(cancellationToken);
        // Keys the result by Code and covers personal subsystems only. A subsystem missing from
        // UsersByOption maps to null rather than zero, and two subsystems sharing a Code would
        // make ToDictionary throw.
        return SubSystemBase.GetInstances().Where(p => p.IsPersonal)
            .ToDictionary(p => p.Code, p => deloOptions.UsersByOption.TryGetValue(p, out var count) ? count : (int?)null);
    }

    private static string GetTrialLicenseType(string s)
    {
        // Only the exact code "Competitive" yields "Competitive"; every other code, including a
        // differently cased one, yields "Basic".
        return s == "Competitive" ? nameof(LicenseType.Competitive) : nameof(LicenseType.Basic);
    }

    protected override async Task<LicenseStatistics> GetTrialLicenseStatisticsAsync(
        CancellationToken cancellationToken = default)
    {
        var result = await _licenseComplianceChecker.GetLastCheckResultAsync(cancellationToken);
        var userCount = await GetOptionsUsageAsync(cancellationToken);
        // Subsystems with HasTrial false, such as ARMGubernatora, are left out. For DeloWebSrv the
        // row gets LicenseType "Basic", OptionType "Simultaneous" and UsedCount null, because
        // non-personal codes never appear in the usage dictionary.
        var options = SubSystemBase.GetInstances().Where(p => p.HasTrial).Select(p => new LicenseOptionStatistics
        {
            OptionCode = p.Code,
            OptionName = p.Name,
            ExpirationDate = null,
            MaximumCount = null,
            UsedCount = userCount.TryGetValue(p.Code, out var count) ? count : null,
            LicenseType = GetTrialLicenseType(p.Code),
            OptionType = (p.IsPersonal ? OptionType.Personal : OptionType.Simultaneous).ToString(),
            IsOptionAvailable = result.IsOptionAvailable(p.Code)
        }).ToArray();
        return new LicenseStatistics
        {
            SystemName = string.Empty,
            Version = string.Empty,
            Organization = string.Empty,
            SerialNumber = string.Empty,
            Options = options
        };
    }
}
