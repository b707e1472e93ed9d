using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserCertificate : IKeyedEntity
{
}

internal class UserCertificate : KeyedEntity, IUserCertificate
{
}
