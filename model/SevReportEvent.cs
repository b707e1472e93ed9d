/*
 * Maps a SevReportEvent entity with two nullable number columns, IsnLclassif and Weight, whose
 * labels come from Resources through the Display keys.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

/// <summary>
/// Both columns are exposed read-write so callers outside the assembly can fill the internal class.
/// </summary>
public interface ISevReportEvent : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? Weight { get; set; }
}

[Display(Name = "SevReportEvent_name", ResourceType = typeof(Resources))]
internal class SevReportEvent : KeyedEntity, ISevReportEvent
{
    [Display(Name = "SevReportEvent_IsnLclassif_name", ResourceType = typeof(Resources))]
    public long? IsnLclassif { get; set; }

    [Display(Name = "SevReportEvent_Weight_name", ResourceType = typeof(Resources))]
    public long? Weight { get; set; }
}
