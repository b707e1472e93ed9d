using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserEditOrgType : IKeyedEntity
{
}

public class UserEditOrgType : KeyedEntity, IUserEditOrgType
{
}
