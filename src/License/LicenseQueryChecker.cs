using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model.Localization;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Platform.AppSettings;
using Briraria.Platform.Licensing.Abstractions;
using Briraria.Platform.Licensing.Models;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.License;

/// <summary>
/// The licence gate of changes: a change runs only under a valid licence that provides the web
/// client (DeloWeb), for a user who holds that option.
/// </summary>
public class LicenseQueryChecker(ILicenseComplianceChecker licenseComplianceChecker)
{
    private const string MrScanNamespace = "MrScan";
    private const string AppSessionCfgTypename = "AppSessionCfg";

    public async Task CheckMutationAsync(User user, MutationContext context)
    {
        var result = await licenseComplianceChecker.GetLastCheckResultAsync(context.CancellationToken);
        if (!result.IsValid)
            throw new LicenseException(SystemErrors.LicenseIsNotValid);

        if (!result.IsOptionAvailable(SubSystemDelo.DeloWeb) || !user.HasOption(SubSystemDelo.DeloWeb))
            throw new LicenseException(string.Format(SystemErrors.LicenseOptionIsAbsent, SubSystemDelo.DeloWeb.Code));
    }

    /// <summary>
    /// Whether the settings are the session settings of the stream scanning application.
    /// </summary>
    public static bool IsAppSettingsAppSessionCfgMrScan(IAppSettings appSettings)
        => appSettings.Namespace == MrScanNamespace && appSettings.Typename == AppSessionCfgTypename;
}
