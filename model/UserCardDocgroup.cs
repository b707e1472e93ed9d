/*
 * Entity for one entry under a UserCard, linked to it by IsnLclassif and DueCard. It carries a
 * FuncNum, its own Due and an Allowed value, and it is also tied directly to UserCl through
 * IsnLclassif.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserCardDocgroup : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    string DueCard { get; set; }

    long? FuncNum { get; set; }

    string Due { get; set; }

    long? Allowed { get; set; }

    IUserCl UserCl { get; set; }
}

/// <summary>
/// All four of IsnLclassif, DueCard, FuncNum and Due form the key, so a card may hold many rows
/// that differ only in FuncNum or Due, but an exact repeat of all four collides.
/// </summary>
[Display(Name = "UserCardDocgroup_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(IsnLclassif), nameof(DueCard), nameof(FuncNum), nameof(Due))]
internal class UserCardDocgroup : KeyedEntity, IUserCardDocgroup
{
    [Display(Name = "UserCardDocgroup_IsnLclassif_name", ResourceType = typeof(Resources))]
    public long? IsnLclassif { get; set; }

    [Display(Name = "UserCardDocgroup_DueCard_name", ResourceType = typeof(Resources))]
    public string DueCard { get; set; }

    [Display(Name = "UserCardDocgroup_FuncNum_name", ResourceType = typeof(Resources))]
    public long? FuncNum { get; set; }

    [Display(Name = "UserCardDocgroup_Due_name", ResourceType = typeof(Resources))]
    public string Due { get; set; }

    [Display(Name = "UserCardDocgroup_Allowed_name", ResourceType = typeof(Resources))]
    public long? Allowed { get; set; }

    [ForeignKey(nameof(IsnLclassif))]
    public UserCl UserCl { get; set; }

    IUserCl IUserCardDocgroup.UserCl { get => UserCl; set => UserCl = (UserCl)value; }
}
