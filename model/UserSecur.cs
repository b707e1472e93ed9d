/*
 * Pairs a user with a security level. Both fields form the key, so a user can hold several levels
 * but each only once, and IsnLclassif also serves as the foreign key to UserCl.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserSecur : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? Securlevel { get; set; }

    IUserCl UserCl { get; set; }
}

[Display(Name = "UserSecur_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(IsnLclassif), nameof(Securlevel))]
internal class UserSecur : KeyedEntity, IUserSecur
{
    [Display(Name = "UserSecur_IsnLclassif_name", ResourceType = typeof(Resources))]
    public long? IsnLclassif { get; set; }

    [Display(Name = "UserSecur_Securlevel_name", ResourceType = typeof(Resources))]
    public long? Securlevel { get; set; }

    [ForeignKey(nameof(IsnLclassif))]
    public UserCl UserCl { get; set; }

    /// <summary>
    /// The cast accepts only the UserCl class; null passes through.
    /// </summary>
    IUserCl IUserSecur.UserCl { get => UserCl; set => UserCl = (UserCl)value; }
}
