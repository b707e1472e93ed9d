using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserCertProfile : IKeyedEntity
{
}

public class UserCertProfile : KeyedEntity, IUserCertProfile
{
}
