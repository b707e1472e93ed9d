using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDepReplace : IKeyedEntity
{
}

public class DepReplace : KeyedEntity, IDepReplace
{
}
