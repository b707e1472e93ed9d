using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserSrchGroup : IKeyedEntity
{
}

[Display(Name = "UserSrchGroup_name", ResourceType = typeof(Resources))]
internal class UserSrchGroup : KeyedEntity, IUserSrchGroup
{
}
