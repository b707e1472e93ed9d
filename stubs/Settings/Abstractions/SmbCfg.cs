// Stand-in for the host platform's settings abstractions (Briraria.Platform.Settings.Abstractions): the
// settings of an SMB share that modules use as a file storage.
namespace Briraria.Platform.Settings.Abstractions;

/// <summary>
/// Settings of an SMB share that serves as a file storage; the instance name is the name of the
/// storage library that stands for it.
/// </summary>
public class SmbCfg
{
    /// <summary>
    /// The share's path as this server reaches it directly (outside Linux).
    /// </summary>
    public string StoragePath { get; set; }

    /// <summary>
    /// The name of the share's mount point under the base directory of variable data (on Linux).
    /// </summary>
    public string MountName { get; set; }
}
