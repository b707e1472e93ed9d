namespace Briraria.Delo.Platform.Storage.Services;

/// <summary>
/// The name of the system that the host shows.
/// </summary>
public interface ISystemNameService
{
    string SystemName { get; }
}
