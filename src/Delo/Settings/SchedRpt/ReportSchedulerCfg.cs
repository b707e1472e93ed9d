namespace Briraria.Delo.Settings.SchedRpt;

/// <summary>
/// Settings of the report scheduler: where the background worker puts the report files.
/// </summary>
public class ReportSchedulerCfg
{
    /// <summary>
    /// The SMB share that holds the report files.
    /// </summary>
    public UseSmb UseSmb { get; set; } = new();
}
