/*
 * Entity keyed by IsnCertProfile that records a nullable IsnUser. Unlike UserCertificate, it
 * declares no UserCl navigation, so the user link here is a bare id.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserCertProfile : IKeyedEntity
{
    long? IsnCertProfile { get; set; }

    long? IsnUser { get; set; }
}

[Display(Name = "UserCertProfile_name", ResourceType = typeof(Resources))]
internal class UserCertProfile : KeyedEntity, IUserCertProfile
{
    [Display(Name = "UserCertProfile_IsnCertProfile_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnCertProfile { get; set; }

    [Display(Name = "UserCertProfile_IsnUser_name", ResourceType = typeof(Resources))]
    public long? IsnUser { get; set; }
}
