using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IReportClaim : IKeyedEntity
{
}

internal class ReportClaim : KeyedEntity, IReportClaim
{
}
