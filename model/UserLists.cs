using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserLists : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? IsnList { get; set; }
}

internal class UserLists : KeyedEntity, IUserLists
{
    public long? IsnLclassif { get; set; }

    [Key]
    public long? IsnList { get; set; }
}
