using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserAudit : IKeyedEntity
{
}

[Display(Name = "UserAudit_name", ResourceType = typeof(Resources))]
internal class UserAudit : KeyedEntity, IUserAudit
{
}
