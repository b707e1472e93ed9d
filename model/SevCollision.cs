using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISevCollision : IKeyedEntity
{
}

internal class SevCollision : KeyedEntity, ISevCollision
{
}
