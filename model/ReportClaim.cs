/*
 * Maps a ReportClaim row that ties a request and an optional user to a report frequency and a work
 * status.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IReportClaim : IKeyedEntity
{
    long? IsnReportClaim { get; set; }

    long IsnRequest { get; set; }

    long? IsnUser { get; set; }

    ReportClaimFrequency Frequency { get; set; }

    ReportClaimWorkStatus ReportStatus { get; set; }
}

[Display(Name = "ReportClaim_name", ResourceType = typeof(Resources))]
internal class ReportClaim : KeyedEntity, IReportClaim
{
    /// <summary>
    /// The key is nullable, so a claim that has not yet been saved can hold null here.
    /// </summary>
    [Display(Name = "ReportClaim_IsnReportClaim_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnReportClaim { get; set; }

    /// <summary>
    /// This property is non-nullable, so a claim created without setting it holds 0.
    /// </summary>
    [Display(Name = "ReportClaim_IsnRequest_name", ResourceType = typeof(Resources))]
    public long IsnRequest { get; set; }

    [Display(Name = "ReportClaim_IsnUser_name", ResourceType = typeof(Resources))]
    public long? IsnUser { get; set; }

    /// <summary>
    /// Frequency and ReportStatus are non-nullable enums, so a new claim starts at each enum's zero
    /// member until they are set.
    /// </summary>
    [Display(Name = "ReportClaim_Frequency_name", ResourceType = typeof(Resources))]
    public ReportClaimFrequency Frequency { get; set; }

    [Display(Name = "ReportClaim_ReportStatus_name", ResourceType = typeof(Resources))]
    public ReportClaimWorkStatus ReportStatus { get; set; }
}
