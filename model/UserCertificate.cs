/*
 * Entity keyed by IsnUserCertificate that belongs to a UserCl through IsnUser and is exposed to
 * IUserCertificate callers as an IUserCl.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserCertificate : IKeyedEntity
{
    long? IsnUserCertificate { get; set; }

    long? IsnUser { get; set; }

    IUserCl UserCl { get; set; }
}

[Display(Name = "UserCertificate_name", ResourceType = typeof(Resources))]
internal class UserCertificate : KeyedEntity, IUserCertificate
{
    [Display(Name = "UserCertificate_IsnUserCertificate_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnUserCertificate { get; set; }

    [Display(Name = "UserCertificate_IsnUser_name", ResourceType = typeof(Resources))]
    public long? IsnUser { get; set; }

    /// <summary>
    /// IsnUser is nullable, so EF Core treats this link as optional, and a row may exist with no
    /// user.
    /// </summary>
    [ForeignKey(nameof(IsnUser))]
    public UserCl UserCl { get; set; }

    /// <summary>
    /// The setter casts, so only a concrete UserCl or null can be assigned.
    /// </summary>
    IUserCl IUserCertificate.UserCl { get => UserCl; set => UserCl = (UserCl)value; }
}
