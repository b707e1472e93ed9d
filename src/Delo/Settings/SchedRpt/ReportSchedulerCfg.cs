using Briraria.Platform.Settings.Abstractions;

namespace Briraria.Delo.Settings.SchedRpt;

/// <summary>
/// Settings of the background report worker.
/// </summary>
public class ReportSchedulerCfg
{
    /// <summary>
    /// The share where the worker keeps the reports.
    /// </summary>
    public UseSmb UseSmb { get; set; }
}
