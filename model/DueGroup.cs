using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDueGroup : IKeyedEntity
{
}

internal class DueGroup : KeyedEntity, IDueGroup
{
}
