using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDepReplace : IKeyedEntity
{
}

internal class DepReplace : KeyedEntity, IDepReplace
{
}
