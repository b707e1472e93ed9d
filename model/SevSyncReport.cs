using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISevSyncReport : IKeyedEntity
{
}

internal class SevSyncReport : KeyedEntity, ISevSyncReport
{
}
