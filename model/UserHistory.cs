using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserHistory : IKeyedEntity
{
}

[Display(Name = "UserHistory_name", ResourceType = typeof(Resources))]
internal class UserHistory : KeyedEntity, IUserHistory
{
}
