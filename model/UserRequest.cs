using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserRequest : IKeyedEntity
{
}

internal class UserRequest : KeyedEntity, IUserRequest
{
}
