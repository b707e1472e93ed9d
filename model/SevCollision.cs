using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISevCollision : IKeyedEntity
{
}

public class SevCollision : KeyedEntity, ISevCollision
{
}
