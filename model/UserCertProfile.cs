using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserCertProfile : IKeyedEntity
{
}

[Display(Name = "UserCertProfile_name", ResourceType = typeof(Resources))]
internal class UserCertProfile : KeyedEntity, IUserCertProfile
{
}
