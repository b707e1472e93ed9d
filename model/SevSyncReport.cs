using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISevSyncReport : IKeyedEntity
{
}

public class SevSyncReport : KeyedEntity, ISevSyncReport
{
}
