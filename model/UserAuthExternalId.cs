using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserAuthExternalId : IKeyedEntity
{
}

public class UserAuthExternalId : KeyedEntity, IUserAuthExternalId
{
}
