using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDeloOwner : IKeyedEntity
{
}

public class DeloOwner : KeyedEntity, IDeloOwner
{
}
