using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDocgroupCl : IKeyedEntity
{
}

internal class DocgroupCl : KeyedEntity, IDocgroupCl
{
}
