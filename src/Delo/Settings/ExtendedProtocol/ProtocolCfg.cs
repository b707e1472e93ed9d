namespace Briraria.Delo.Settings.ExtendedProtocol;

/// <summary>
/// Settings of the extended protocol.
/// </summary>
public class ProtocolCfg
{
    /// <summary>
    /// Whether rows are written at all.
    /// </summary>
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// How many writes may run at once; 0 keeps the default.
    /// </summary>
    public long SemMaximumCount { get; set; }
}
