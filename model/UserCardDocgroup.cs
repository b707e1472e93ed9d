using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserCardDocgroup : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    string DueCard { get; set; }

    long? FuncNum { get; set; }

    string Due { get; set; }

    long? Allowed { get; set; }
}

[PrimaryKey(nameof(IsnLclassif), nameof(DueCard), nameof(FuncNum), nameof(Due))]
internal class UserCardDocgroup : KeyedEntity, IUserCardDocgroup
{
    public long? IsnLclassif { get; set; }

    public string DueCard { get; set; }

    public long? FuncNum { get; set; }

    public string Due { get; set; }

    public long? Allowed { get; set; }
}
