/*
 * Entity keyed by (IsnLclassif, Due) that belongs to one UserCl and owns the UserCardDocgroup rows
 * for that user and Due value. It also carries a Funclist string and a HomeCard value.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserCard : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    string Due { get; set; }

    string Funclist { get; set; }

    long? HomeCard { get; set; }

    ICollection<IUserCardDocgroup> UserCardDocgroups { get; set; }

    IUserCl UserCl { get; set; }
}

[Display(Name = "UserCard_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(IsnLclassif), nameof(Due))]
internal class UserCard : KeyedEntity, IUserCard
{
    [Display(Name = "UserCard_IsnLclassif_name", ResourceType = typeof(Resources))]
    public long? IsnLclassif { get; set; }

    [Display(Name = "UserCard_Due_name", ResourceType = typeof(Resources))]
    public string Due { get; set; }

    [Display(Name = "UserCard_Funclist_name", ResourceType = typeof(Resources))]
    public string Funclist { get; set; }

    [Display(Name = "UserCard_HomeCard_name", ResourceType = typeof(Resources))]
    public long? HomeCard { get; set; }

    /// <summary>
    /// The composite foreign key lists UserCardDocgroup's properties in the order of this key:
    /// IsnLclassif matches IsnLclassif, and DueCard matches Due. For example, a card (5, "A") owns
    /// the docgroup rows with IsnLclassif 5 and DueCard "A".
    /// </summary>
    [ForeignKey("IsnLclassif,DueCard")]
    public List<UserCardDocgroup> UserCardDocgroups { get; set; } = new();

    /// <summary>
    /// Writes copy the items into a new List, and a null value leaves UserCardDocgroups null.
    /// </summary>
    ICollection<IUserCardDocgroup> IUserCard.UserCardDocgroups { get => new CollectionAdapter<UserCardDocgroup, IUserCardDocgroup>(UserCardDocgroups); set => UserCardDocgroups = value?.Cast<UserCardDocgroup>().ToList(); }

    [ForeignKey(nameof(IsnLclassif))]
    public UserCl UserCl { get; set; }

    IUserCl IUserCard.UserCl { get => UserCl; set => UserCl = (UserCl)value; }
}
