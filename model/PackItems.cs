using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPackItems : IKeyedEntity
{
}

public class PackItems : KeyedEntity, IPackItems
{
}
