using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserRequest : IKeyedEntity
{
}

[Display(Name = "UserRequest_name", ResourceType = typeof(Resources))]
internal class UserRequest : KeyedEntity, IUserRequest
{
}
