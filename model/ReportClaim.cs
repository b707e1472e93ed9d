using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IReportClaim : IKeyedEntity
{
}

[Display(Name = "ReportClaim_name", ResourceType = typeof(Resources))]
internal class ReportClaim : KeyedEntity, IReportClaim
{
}
