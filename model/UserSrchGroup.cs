using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserSrchGroup : IKeyedEntity
{
}

internal class UserSrchGroup : KeyedEntity, IUserSrchGroup
{
}
