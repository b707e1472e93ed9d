// Stand-in for the host platform's settings service (Briraria.Platform.AppSettings): a settings
// object by type and instance name, read from the configuration section
// Briraria:<last part of the type's namespace>:<name> (ProtocolCfg "Default" ->
// Briraria:ExtendedProtocol:Default); without one, the type's defaults.
using Microsoft.Extensions.Configuration;

namespace Briraria.Platform.AppSettings;

public interface IAppSettingsService
{
    Task<T> GetAsync<T>(string name, CancellationToken cancellationToken = default);
}

public class AppSettingsService(IConfiguration configuration = null) : IAppSettingsService
{
    public Task<T> GetAsync<T>(string name, CancellationToken cancellationToken = default)
    {
        var section = configuration?.GetSection($"Briraria:{typeof(T).Namespace?.Split('.').Last()}:{name}");
        return Task.FromResult(section != null && section.Exists() ? section.Get<T>() : Activator.CreateInstance<T>());
    }
}
