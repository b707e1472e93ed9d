/*
 * Maps a ReportResult row that refers to its claim only by the plain id IsnReportClaim and stores
 * a file path and a user id. No navigation property links it to ReportClaim, so reaching the claim
 * means looking it up by that id.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IReportResult : IKeyedEntity
{
    long? IsnReportResult { get; set; }

    long? IsnReportClaim { get; set; }

    string FilePath { get; set; }

    long? IsnUser { get; set; }
}

[Display(Name = "ReportResult_name", ResourceType = typeof(Resources))]
internal class ReportResult : KeyedEntity, IReportResult
{
    [Display(Name = "ReportResult_IsnReportResult_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnReportResult { get; set; }

    [Display(Name = "ReportResult_IsnReportClaim_name", ResourceType = typeof(Resources))]
    public long? IsnReportClaim { get; set; }

    /// <summary>
    /// The path is stored as given; nothing here checks it.
    /// </summary>
    [Display(Name = "ReportResult_FilePath_name", ResourceType = typeof(Resources))]
    public string FilePath { get; set; }

    [Display(Name = "ReportResult_IsnUser_name", ResourceType = typeof(Resources))]
    public long? IsnUser { get; set; }
}
