using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IReportClaim : IKeyedEntity
{
}

public class ReportClaim : KeyedEntity, IReportClaim
{
}
