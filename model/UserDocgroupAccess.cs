/*
 * Entity giving one Allowed value per user and Due string. The key (IsnLclassif, Due) allows each
 * user at most one row per Due, and the UserCl navigation uses IsnLclassif as its foreign key.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserDocgroupAccess : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    string Due { get; set; }

    long? Allowed { get; set; }

    IUserCl UserCl { get; set; }
}

[Display(Name = "UserDocgroupAccess_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(IsnLclassif), nameof(Due))]
internal class UserDocgroupAccess : KeyedEntity, IUserDocgroupAccess
{
    [Display(Name = "UserDocgroupAccess_IsnLclassif_name", ResourceType = typeof(Resources))]
    public long? IsnLclassif { get; set; }

    [Display(Name = "UserDocgroupAccess_Due_name", ResourceType = typeof(Resources))]
    public string Due { get; set; }

    [Display(Name = "UserDocgroupAccess_Allowed_name", ResourceType = typeof(Resources))]
    public long? Allowed { get; set; }

    /// <summary>
    /// IsnLclassif is both part of the key and the foreign key, so a row's owner is fixed by its
    /// identity.
    /// </summary>
    [ForeignKey(nameof(IsnLclassif))]
    public UserCl UserCl { get; set; }

    IUserCl IUserDocgroupAccess.UserCl { get => UserCl; set => UserCl = (UserCl)value; }
}
