/*
 * Entity keyed by IsnUserEditOrgType that links a row to a UserCl through the nullable IsnUser,
 * which makes the user optional. The interface member exposes the user as an IUserCl.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserEditOrgType : IKeyedEntity
{
    long? IsnUserEditOrgType { get; set; }

    long? IsnUser { get; set; }

    IUserCl UserCl { get; set; }
}

[Display(Name = "UserEditOrgType_name", ResourceType = typeof(Resources))]
internal class UserEditOrgType : KeyedEntity, IUserEditOrgType
{
    [Display(Name = "UserEditOrgType_IsnUserEditOrgType_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnUserEditOrgType { get; set; }

    [Display(Name = "UserEditOrgType_IsnUser_name", ResourceType = typeof(Resources))]
    public long? IsnUser { get; set; }

    [ForeignKey(nameof(IsnUser))]
    public UserCl UserCl { get; set; }

    /// <summary>
    /// Only a concrete UserCl or null can be assigned; any other IUserCl throws
    /// InvalidCastException.
    /// </summary>
    IUserCl IUserEditOrgType.UserCl { get => UserCl; set => UserCl = (UserCl)value; }
}
