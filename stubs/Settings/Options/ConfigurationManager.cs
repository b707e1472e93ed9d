// Stand-in for the host platform's options store (Briraria.Platform.Storage): the module's
// options by name, as the host's configuration holds them (section "Services"), else the given
// default. The host's store also tells options that the licence unlocks; the stand-in reads them
// all alike.
using Microsoft.Extensions.Configuration;

namespace Briraria.Platform.Storage;

public enum OptionsSource
{
    Unlocked,
    All,
}

public static class ConfigurationManager
{
    /// <summary>
    /// The configuration the host reads its options from; none until the host sets it.
    /// </summary>
    public static IConfiguration Configuration { get; set; }

    public static T GetValue<T>(string name, T defaultValue, OptionsSource source)
        => Configuration == null ? defaultValue : Configuration.GetSection("Services").GetValue(name, defaultValue);
}

/// <summary>
/// The module's options (their names).
/// </summary>
public class ServicesOptions
{
    public bool ArchiveSupport { get; set; }
}

/// <summary>
/// The defaults of the module's options.
/// </summary>
public static class _Services
{
    public const bool ArchiveSupport = false;
}
