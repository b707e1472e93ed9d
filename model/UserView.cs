using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserView : IKeyedEntity
{
}

[Display(Name = "UserView_name", ResourceType = typeof(Resources))]
internal class UserView : KeyedEntity, IUserView
{
}
