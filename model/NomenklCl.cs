using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface INomenklCl : IKeyedEntity
{
}

internal class NomenklCl : KeyedEntity, INomenklCl
{
}
