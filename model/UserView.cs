using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserView : IKeyedEntity
{
}

internal class UserView : KeyedEntity, IUserView
{
}
