using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserView : IKeyedEntity
{
}

public class UserView : KeyedEntity, IUserView
{
}
