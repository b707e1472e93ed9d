using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserCard : IKeyedEntity
{
    long IsnLclassif { get; set; }

    string Due { get; set; }

    string Funclist { get; set; }
}

public class UserCard : KeyedEntity, IUserCard
{
    [Key]
    public long IsnLclassif { get; set; }

    [Key]
    public string Due { get; set; }

    public string Funclist { get; set; }
}
