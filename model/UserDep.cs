using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserDep : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? FuncNum { get; set; }

    string Due { get; set; }

    int? Deep { get; set; }

    long? Allowed { get; set; }

    long? Weight { get; set; }

    IUserCl UserCl { get; set; }
}

[PrimaryKey(nameof(IsnLclassif), nameof(FuncNum), nameof(Due))]
internal class UserDep : KeyedEntity, IUserDep
{
    public long? IsnLclassif { get; set; }

    public long? FuncNum { get; set; }

    public string Due { get; set; }

    public int? Deep { get; set; }

    public long? Allowed { get; set; }

    public long? Weight { get; set; }

    [ForeignKey(nameof(IsnLclassif))]
    public UserCl UserCl { get; set; }

    IUserCl IUserDep.UserCl { get => UserCl; set => UserCl = (UserCl)value; }
}
