using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPackItems : IKeyedEntity
{
}

internal class PackItems : KeyedEntity, IPackItems
{
}
