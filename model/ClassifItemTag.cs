using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IClassifItemTag : IKeyedEntity
{
}

internal class ClassifItemTag : KeyedEntity, IClassifItemTag
{
}
