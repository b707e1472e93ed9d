namespace Briraria.Delo.Settings.SchedRpt;

/// <summary>
/// Settings of an SMB storage library: where the share is reached from this server.
/// </summary>
public class SmbCfg
{
    /// <summary>
    /// The path of the share (used where it is not mounted, i.e. off Linux).
    /// </summary>
    public string StoragePath { get; set; }

    /// <summary>
    /// The mount point of the share under the base directory (Linux).
    /// </summary>
    public string MountName { get; set; }
}
