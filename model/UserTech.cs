/*
 * Maps a row keyed by user, function number and Due code, as UserRightDocgroup is, carrying a
 * required Allowed value and an optional ClassifId. IsnLclassif is the foreign key to UserCl.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserTech : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? FuncNum { get; set; }

    string Due { get; set; }

    long Allowed { get; set; }

    long? ClassifId { get; set; }

    IUserCl UserCl { get; set; }
}

[Display(Name = "UserTech_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(IsnLclassif), nameof(FuncNum), nameof(Due))]
internal class UserTech : KeyedEntity, IUserTech
{
    [Display(Name = "UserTech_IsnLclassif_name", ResourceType = typeof(Resources))]
    public long? IsnLclassif { get; set; }

    [Display(Name = "UserTech_FuncNum_name", ResourceType = typeof(Resources))]
    public long? FuncNum { get; set; }

    [Display(Name = "UserTech_Due_name", ResourceType = typeof(Resources))]
    public string Due { get; set; }

    /// <summary>
    /// Allowed is a non-nullable long, so a new object that never sets it holds 0.
    /// </summary>
    [Display(Name = "UserTech_Allowed_name", ResourceType = typeof(Resources))]
    public long Allowed { get; set; }

    [Display(Name = "UserTech_ClassifId_name", ResourceType = typeof(Resources))]
    public long? ClassifId { get; set; }

    [ForeignKey(nameof(IsnLclassif))]
    public UserCl UserCl { get; set; }

    /// <summary>
    /// Only the UserCl class can be assigned; any other IUserCl implementation throws
    /// InvalidCastException.
    /// </summary>
    IUserCl IUserTech.UserCl { get => UserCl; set => UserCl = (UserCl)value; }
}
