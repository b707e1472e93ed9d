using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserSecur : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? Securlevel { get; set; }
}

[PrimaryKey(nameof(IsnLclassif), nameof(Securlevel))]
internal class UserSecur : KeyedEntity, IUserSecur
{
    public long? IsnLclassif { get; set; }

    public long? Securlevel { get; set; }
}
