using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDeloOwner : IKeyedEntity
{
}

[Display(Name = "DeloOwner_name", ResourceType = typeof(Resources))]
internal class DeloOwner : KeyedEntity, IDeloOwner
{
}
