using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserOrganiz : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? FuncNum { get; set; }

    string Due { get; set; }

    long? Weight { get; set; }

    IUserCl UserCl { get; set; }
}

[PrimaryKey(nameof(IsnLclassif), nameof(FuncNum), nameof(Due))]
internal class UserOrganiz : KeyedEntity, IUserOrganiz
{
    public long? IsnLclassif { get; set; }

    public long? FuncNum { get; set; }

    public string Due { get; set; }

    public long? Weight { get; set; }

    [ForeignKey(nameof(IsnLclassif))]
    public UserCl UserCl { get; set; }

    IUserCl IUserOrganiz.UserCl { get => UserCl; set => UserCl = (UserCl)value; }
}
