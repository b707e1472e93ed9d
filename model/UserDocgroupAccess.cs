using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserDocgroupAccess : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    string Due { get; set; }

    long? Allowed { get; set; }
}

[PrimaryKey(nameof(IsnLclassif), nameof(Due))]
internal class UserDocgroupAccess : KeyedEntity, IUserDocgroupAccess
{
    public long? IsnLclassif { get; set; }

    public string Due { get; set; }

    public long? Allowed { get; set; }
}
