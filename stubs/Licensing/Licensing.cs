// Stand-in for the host platform's licence service (Briraria.Platform.Licensing.*): the result of
// the last licence check, the checker that gives it, and the statistics base. This stand-in has no
// licence server: its checker reports no valid licence and no options, always.
using Briraria.Platform.Licensing.Abstractions;
using Briraria.Platform.Licensing.Extensions;
using Briraria.Platform.Licensing.Models;

namespace Briraria.Platform.Licensing.Models
{
    public class LicenseComplianceCheckResult
    {
        public bool IsValid { get; init; }

        /// <summary>
        /// The state of the last check: Valid only for a valid licence.
        /// </summary>
        public LicenseValidationStatus Status => IsValid ? LicenseValidationStatus.Valid : LicenseValidationStatus.NotValid;

        public LicenseInfo LicenseInfo { get; init; }
    }

    public enum LicenseValidationStatus
    {
        NotValid,
        Valid,
    }

    public class LicenseInfo
    {
        public string SystemName { get; init; }

        public string Version { get; init; }

        public string Organization { get; init; }

        public string SerialNumber { get; init; }

        public IReadOnlyList<LicenseOptionWrapper> Options { get; init; } = [];
    }

    public class LicenseOptionWrapper
    {
        public string Code { get; init; }

        public string Name { get; init; }

        public LicenseType LicenseType { get; init; }

        public OptionType OptionType { get; init; }

        public int? Count { get; init; }

        public DateTime? ExpirationDate { get; init; }

        /// <summary>
        /// Whether the option's term is over: it has an expiration date before today (UTC).
        /// </summary>
        public bool IsDateExpired() => ExpirationDate != null && ExpirationDate.Value.Date < DateTime.UtcNow.Date;
    }

    public enum LicenseType
    {
        Absolute,
        Number,
        Basic,
        Competitive,
    }

    public enum OptionType
    {
        Personal,
        Simultaneous,
    }

    public class LicenseStatistics
    {
        public string SystemName { get; init; }

        public string Version { get; init; }

        public string Organization { get; init; }

        public string SerialNumber { get; init; }

        public LicenseOptionStatistics[] Options { get; init; }
    }

    public class LicenseOptionStatistics
    {
        public string OptionCode { get; init; }

        public string OptionName { get; init; }

        public DateTime? ExpirationDate { get; init; }

        public int? MaximumCount { get; init; }

        public int? UsedCount { get; init; }

        public string LicenseType { get; init; }

        public string OptionType { get; init; }

        public bool IsOptionAvailable { get; init; }
    }

    /// <summary>
    /// A change refused by the licence.
    /// </summary>
    public class LicenseException(string message) : Exception(message)
    {
    }
}

namespace Briraria.Platform.Licensing.Localization
{
    /// <summary>
    /// The licence service's messages.
    /// </summary>
    public static class LicenseLoc
    {
        public static string LicenseExpired => "The licence has expired.";
    }
}

namespace Briraria.Platform.Licensing.Extensions
{
    public static class LicenseComplianceCheckResultExtensions
    {
        /// <summary>
        /// An option is available only under a valid licence that lists it.
        /// </summary>
        public static bool IsOptionAvailable(this LicenseComplianceCheckResult result, string code)
            => result.IsValid && result.LicenseInfo?.Options.Any(p => p.Code == code) == true;
    }
}

namespace Briraria.Platform.Licensing.Abstractions
{
    public interface ILicenseComplianceChecker
    {
        Task<LicenseComplianceCheckResult> GetLastCheckResultAsync(CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// No licence server here: no valid licence, no options.
    /// </summary>
    public class LicenseComplianceChecker : ILicenseComplianceChecker
    {
        public Task<LicenseComplianceCheckResult> GetLastCheckResultAsync(CancellationToken cancellationToken = default)
            => Task.FromResult(new LicenseComplianceCheckResult { IsValid = false });
    }
}

namespace Briraria.Platform.Licensing.Services
{
    /// <summary>
    /// The statistics that the host shows: the options of a valid licence with their use, else the
    /// trial statistics of the module.
    /// </summary>
    public abstract class LicenseStatisticsBase(ILicenseComplianceChecker licenseComplianceChecker)
    {
        protected abstract Task<Dictionary<string, int?>> GetOptionsUsageAsync(CancellationToken cancellationToken = default);

        protected abstract Task<LicenseStatistics> GetTrialLicenseStatisticsAsync(CancellationToken cancellationToken = default);

        public async Task<LicenseStatistics> GetLicenseStatisticsAsync(CancellationToken cancellationToken = default)
        {
            var result = await licenseComplianceChecker.GetLastCheckResultAsync(cancellationToken);
            if (!result.IsValid || result.LicenseInfo == null)
                return await GetTrialLicenseStatisticsAsync(cancellationToken);

            var usage = await GetOptionsUsageAsync(cancellationToken);
            return new LicenseStatistics
            {
                SystemName = result.LicenseInfo.SystemName,
                Version = result.LicenseInfo.Version,
                Organization = result.LicenseInfo.Organization,
                SerialNumber = result.LicenseInfo.SerialNumber,
                Options = result.LicenseInfo.Options.Select(p => new LicenseOptionStatistics
                {
                    OptionCode = p.Code,
                    OptionName = p.Name,
                    ExpirationDate = p.ExpirationDate,
                    MaximumCount = p.Count,
                    UsedCount = usage.TryGetValue(p.Code, out var count) ? count : null,
                    LicenseType = p.LicenseType.ToString(),
                    OptionType = p.OptionType.ToString(),
                    IsOptionAvailable = result.IsOptionAvailable(p.Code),
                }).ToArray(),
            };
        }
    }
}
