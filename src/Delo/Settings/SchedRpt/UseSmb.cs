namespace Briraria.Delo.Settings.SchedRpt;

/// <summary>
/// A reference from a settings object to an SMB storage library (<see cref="SmbCfg"/>).
/// </summary>
public class UseSmb
{
    /// <summary>
    /// The instance name of the <see cref="SmbCfg"/> settings used.
    /// </summary>
    public string InstanceId { get; set; }

    /// <summary>
    /// The directory on the share, relative to its root.
    /// </summary>
    public string Directory { get; set; }
}
