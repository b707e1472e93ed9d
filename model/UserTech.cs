using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserTech : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? FuncNum { get; set; }

    string Due { get; set; }

    long Allowed { get; set; }

    long? ClassifId { get; set; }
}

[PrimaryKey(nameof(IsnLclassif), nameof(FuncNum), nameof(Due))]
internal class UserTech : KeyedEntity, IUserTech
{
    public long? IsnLclassif { get; set; }

    public long? FuncNum { get; set; }

    public string Due { get; set; }

    public long Allowed { get; set; }

    public long? ClassifId { get; set; }
}
