using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserAudit : IKeyedEntity
{
}

internal class UserAudit : KeyedEntity, IUserAudit
{
}
