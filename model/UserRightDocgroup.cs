/*
 * Maps a row keyed by a user, a function number and a Due code that carries a nullable Allowed
 * value. The key allows one Allowed value per user, FuncNum and Due, and IsnLclassif also leads to
 * the user.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserRightDocgroup : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? FuncNum { get; set; }

    string Due { get; set; }

    long? Allowed { get; set; }

    IUserCl UserCl { get; set; }
}

[Display(Name = "UserRightDocgroup_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(IsnLclassif), nameof(FuncNum), nameof(Due))]
internal class UserRightDocgroup : KeyedEntity, IUserRightDocgroup
{
    [Display(Name = "UserRightDocgroup_IsnLclassif_name", ResourceType = typeof(Resources))]
    public long? IsnLclassif { get; set; }

    [Display(Name = "UserRightDocgroup_FuncNum_name", ResourceType = typeof(Resources))]
    public long? FuncNum { get; set; }

    [Display(Name = "UserRightDocgroup_Due_name", ResourceType = typeof(Resources))]
    public string Due { get; set; }

    /// <summary>
    /// Allowed is nullable here, unlike UserTech.Allowed, which is a plain long.
    /// </summary>
    [Display(Name = "UserRightDocgroup_Allowed_name", ResourceType = typeof(Resources))]
    public long? Allowed { get; set; }

    [ForeignKey(nameof(IsnLclassif))]
    public UserCl UserCl { get; set; }

    /// <summary>
    /// Only the UserCl class can be assigned; another IUserCl implementation throws
    /// InvalidCastException.
    /// </summary>
    IUserCl IUserRightDocgroup.UserCl { get => UserCl; set => UserCl = (UserCl)value; }
}
