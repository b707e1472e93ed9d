using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserCabinet : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? IsnCabinet { get; set; }

    string Due { get; set; }

    long? HomeCabinet { get; set; }
}

[PrimaryKey(nameof(IsnLclassif), nameof(IsnCabinet))]
internal class UserCabinet : KeyedEntity, IUserCabinet
{
    public long? IsnLclassif { get; set; }

    public long? IsnCabinet { get; set; }

    public string Due { get; set; }

    public long? HomeCabinet { get; set; }
}
