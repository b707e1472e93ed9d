/*
 * Maps a row that links a user, a function number and a Due code, with a Weight. The composite key
 * allows only one row per triple of (IsnLclassif, FuncNum, Due), and IsnLclassif also leads to the
 * user.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserOrganiz : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? FuncNum { get; set; }

    string Due { get; set; }

    long? Weight { get; set; }

    IUserCl UserCl { get; set; }
}

[Display(Name = "UserOrganiz_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(IsnLclassif), nameof(FuncNum), nameof(Due))]
internal class UserOrganiz : KeyedEntity, IUserOrganiz
{
    [Display(Name = "UserOrganiz_IsnLclassif_name", ResourceType = typeof(Resources))]
    public long? IsnLclassif { get; set; }

    [Display(Name = "UserOrganiz_FuncNum_name", ResourceType = typeof(Resources))]
    public long? FuncNum { get; set; }

    [Display(Name = "UserOrganiz_Due_name", ResourceType = typeof(Resources))]
    public string Due { get; set; }

    /// <summary>
    /// The weight registration orders Weight separately for each user and FuncNum pair.
    /// </summary>
    [Display(Name = "UserOrganiz_Weight_name", ResourceType = typeof(Resources))]
    public long? Weight { get; set; }

    [ForeignKey(nameof(IsnLclassif))]
    public UserCl UserCl { get; set; }

    /// <summary>
    /// Assigning any IUserCl other than the UserCl class throws InvalidCastException. Null is
    /// accepted and clears the navigation.
    /// </summary>
    IUserCl IUserOrganiz.UserCl { get => UserCl; set => UserCl = (UserCl)value; }
}
