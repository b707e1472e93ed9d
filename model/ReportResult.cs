using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IReportResult : IKeyedEntity
{
}

[Display(Name = "ReportResult_name", ResourceType = typeof(Resources))]
internal class ReportResult : KeyedEntity, IReportResult
{
}
