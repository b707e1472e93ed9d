using Briraria.Platform.AppSettings;

namespace Briraria.Delo.Abstractions.Cfg;

/// <summary>
/// The settings as the host's settings service gives them; settings that are not there, their
/// type's defaults.
/// </summary>
internal class AppSettingsFromService(IAppSettingsService appSettingsService) : IAppSettings
{
    public T Get<T>(string name) => appSettingsService.GetAsync<T>(name).GetAwaiter().GetResult() ?? Activator.CreateInstance<T>();
}
