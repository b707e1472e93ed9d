using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRdsExport : IKeyedEntity
{
}

internal class RdsExport : KeyedEntity, IRdsExport
{
}
