using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDepReplace : IKeyedEntity
{
}

[Display(Name = "DepReplace_name", ResourceType = typeof(Resources))]
internal class DepReplace : KeyedEntity, IDepReplace
{
}
