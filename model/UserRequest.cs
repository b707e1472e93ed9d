using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserRequest : IKeyedEntity
{
}

public class UserRequest : KeyedEntity, IUserRequest
{
}
