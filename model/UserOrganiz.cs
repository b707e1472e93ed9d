using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserOrganiz : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? FuncNum { get; set; }

    string Due { get; set; }

    long? Weight { get; set; }
}

[PrimaryKey(nameof(IsnLclassif), nameof(FuncNum), nameof(Due))]
internal class UserOrganiz : KeyedEntity, IUserOrganiz
{
    public long? IsnLclassif { get; set; }

    public long? FuncNum { get; set; }

    public string Due { get; set; }

    public long? Weight { get; set; }
}
