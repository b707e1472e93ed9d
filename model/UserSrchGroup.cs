using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserSrchGroup : IKeyedEntity
{
}

public class UserSrchGroup : KeyedEntity, IUserSrchGroup
{
}
