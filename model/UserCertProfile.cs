using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserCertProfile : IKeyedEntity
{
}

internal class UserCertProfile : KeyedEntity, IUserCertProfile
{
}
