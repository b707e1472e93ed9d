/*
 * Entity for a per-user row keyed by (IsnLclassif, FuncNum, Due), so one user can hold many rows
 * that differ by FuncNum or Due. It adds Deep, Allowed and Weight values and belongs to UserCl
 * through IsnLclassif.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserDep : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? FuncNum { get; set; }

    string Due { get; set; }

    int? Deep { get; set; }

    long? Allowed { get; set; }

    long? Weight { get; set; }

    IUserCl UserCl { get; set; }
}

[Display(Name = "UserDep_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(IsnLclassif), nameof(FuncNum), nameof(Due))]
internal class UserDep : KeyedEntity, IUserDep
{
    [Display(Name = "UserDep_IsnLclassif_name", ResourceType = typeof(Resources))]
    public long? IsnLclassif { get; set; }

    [Display(Name = "UserDep_FuncNum_name", ResourceType = typeof(Resources))]
    public long? FuncNum { get; set; }

    [Display(Name = "UserDep_Due_name", ResourceType = typeof(Resources))]
    public string Due { get; set; }

    /// <summary>
    /// Deep is an int?, while the other numeric fields are long?, so values beyond the int range
    /// cannot be stored here.
    /// </summary>
    [Display(Name = "UserDep_Deep_name", ResourceType = typeof(Resources))]
    public int? Deep { get; set; }

    [Display(Name = "UserDep_Allowed_name", ResourceType = typeof(Resources))]
    public long? Allowed { get; set; }

    [Display(Name = "UserDep_Weight_name", ResourceType = typeof(Resources))]
    public long? Weight { get; set; }

    [ForeignKey(nameof(IsnLclassif))]
    public UserCl UserCl { get; set; }

    /// <summary>
    /// The setter casts, so an IUserCl that is not a UserCl throws InvalidCastException.
    /// </summary>
    IUserCl IUserDep.UserCl { get => UserCl; set => UserCl = (UserCl)value; }
}
