using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefAccessCard : IKeyedEntity
{
}

[Display(Name = "RefAccessCard_name", ResourceType = typeof(Resources))]
internal class RefAccessCard : KeyedEntity, IRefAccessCard
{
}
