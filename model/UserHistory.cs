using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserHistory : IKeyedEntity
{
}

internal class UserHistory : KeyedEntity, IUserHistory
{
}
