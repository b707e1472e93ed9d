using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDeloOwner : IKeyedEntity
{
}

internal class DeloOwner : KeyedEntity, IDeloOwner
{
}
