// Stand-in for the host platform's settings abstractions (Briraria.Platform.Settings.Abstractions): a
// use of an SMB share inside a module's own settings.
namespace Briraria.Platform.Settings.Abstractions;

/// <summary>
/// A use of an SMB share inside other settings: which share (the instance of its
/// <see cref="SmbCfg"/>) and the directory on it.
/// </summary>
public class UseSmb
{
    /// <summary>
    /// The instance name of the share's <see cref="SmbCfg"/>.
    /// </summary>
    public string InstanceId { get; set; }

    /// <summary>
    /// The directory on the share.
    /// </summary>
    public string Directory { get; set; }
}
