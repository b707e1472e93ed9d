using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IReportResult : IKeyedEntity
{
}

internal class ReportResult : KeyedEntity, IReportResult
{
}
