using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserAuthExternalId : IKeyedEntity
{
}

internal class UserAuthExternalId : KeyedEntity, IUserAuthExternalId
{
}
