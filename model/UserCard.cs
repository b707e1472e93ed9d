using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserCard : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    string Due { get; set; }

    string Funclist { get; set; }

    long? HomeCard { get; set; }

    ICollection<IUserCardDocgroup> UserCardDocgroups { get; set; }
}

[PrimaryKey(nameof(IsnLclassif), nameof(Due))]
internal class UserCard : KeyedEntity, IUserCard
{
    public long? IsnLclassif { get; set; }

    public string Due { get; set; }

    public string Funclist { get; set; }

    public long? HomeCard { get; set; }

    [ForeignKey("IsnLclassif,DueCard")]
    public List<UserCardDocgroup> UserCardDocgroups { get; set; } = new();

    ICollection<IUserCardDocgroup> IUserCard.UserCardDocgroups { get => new CollectionAdapter<UserCardDocgroup, IUserCardDocgroup>(UserCardDocgroups); set => UserCardDocgroups = value?.Cast<UserCardDocgroup>().ToList(); }
}
