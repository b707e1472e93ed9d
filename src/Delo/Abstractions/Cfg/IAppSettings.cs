namespace Briraria.Delo.Abstractions.Cfg;

/// <summary>
/// The application settings by type and instance name, read synchronously.
/// </summary>
public interface IAppSettings
{
    T Get<T>(string name);
}
