using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserAuthExternalId : IKeyedEntity
{
}

[Display(Name = "UserAuthExternalId_name", ResourceType = typeof(Resources))]
internal class UserAuthExternalId : KeyedEntity, IUserAuthExternalId
{
}
