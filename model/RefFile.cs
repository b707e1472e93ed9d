using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefFile : IKeyedEntity
{
    long IsnRefFile { get; set; }

    long? RefFileType { get; set; }

    long? IsnFileType { get; set; }

    string Name { get; set; }

    string Description { get; set; }

    long? IsnRefDoc { get; set; }

    long? KindDoc { get; set; }

    DateTime? InsDate { get; set; }

    long? InsWho { get; set; }

    IUserCl UserIns { get; set; }

    DateTime? UpdDate { get; set; }

    long? UpdWho { get; set; }

    IUserCl UserUpd { get; set; }
}

internal class RefFile : KeyedEntity, IRefFile
{
    [Key]
    public long IsnRefFile { get; set; }

    public long? RefFileType { get; set; }

    public long? IsnFileType { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public long? IsnRefDoc { get; set; }

    public long? KindDoc { get; set; }

    public DateTime? InsDate { get; set; }

    public long? InsWho { get; set; }

    [ForeignKey(nameof(InsWho))]
    public UserCl UserIns { get; set; }

    IUserCl IRefFile.UserIns { get => UserIns; set => UserIns = (UserCl)value; }

    public DateTime? UpdDate { get; set; }

    public long? UpdWho { get; set; }

    [ForeignKey(nameof(UpdWho))]
    public UserCl UserUpd { get; set; }

    IUserCl IRefFile.UserUpd { get => UserUpd; set => UserUpd = (UserCl)value; }
}
