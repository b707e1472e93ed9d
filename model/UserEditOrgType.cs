using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserEditOrgType : IKeyedEntity
{
}

internal class UserEditOrgType : KeyedEntity, IUserEditOrgType
{
}
