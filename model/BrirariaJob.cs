using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IBrirariaJob : IKeyedEntity
{
}

[Display(Name = "BrirariaJob_name", ResourceType = typeof(Resources))]
internal class BrirariaJob : KeyedEntity, IBrirariaJob
{
}
