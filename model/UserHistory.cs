/*
 * Entity keyed by IsnUserHistory that ties a history row to a UserCl through IsnLclassif and
 * exposes that user through IUserHistory as an IUserCl.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserHistory : IKeyedEntity
{
    long? IsnUserHistory { get; set; }

    long? IsnLclassif { get; set; }

    IUserCl UserCl { get; set; }
}

[Display(Name = "UserHistory_name", ResourceType = typeof(Resources))]
internal class UserHistory : KeyedEntity, IUserHistory
{
    [Display(Name = "UserHistory_IsnUserHistory_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnUserHistory { get; set; }

    [Display(Name = "UserHistory_IsnLclassif_name", ResourceType = typeof(Resources))]
    public long? IsnLclassif { get; set; }

    /// <summary>
    /// IsnLclassif is nullable, so the relationship is optional, and rows without a user are
    /// allowed.
    /// </summary>
    [ForeignKey(nameof(IsnLclassif))]
    public UserCl UserCl { get; set; }

    IUserCl IUserHistory.UserCl { get => UserCl; set => UserCl = (UserCl)value; }
}
