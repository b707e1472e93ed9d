using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserCertificate : IKeyedEntity
{
    long? IsnUser { get; set; }
}

[Display(Name = "UserCertificate_name", ResourceType = typeof(Resources))]
internal class UserCertificate : KeyedEntity, IUserCertificate
{
    [Display(Name = "UserCertificate_IsnUser_name", ResourceType = typeof(Resources))]
    public long? IsnUser { get; set; }
}
