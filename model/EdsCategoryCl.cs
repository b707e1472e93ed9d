using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IEdsCategoryCl : IKeyedEntity
{
}

internal class EdsCategoryCl : KeyedEntity, IEdsCategoryCl
{
}
