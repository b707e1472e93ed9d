using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IProt : IKeyedEntity
{
    string TableId { get; set; }

    string OperId { get; set; }

    string SuboperId { get; set; }

    string OperDescribe { get; set; }

    long? RefIsn { get; set; }

    DateTime? TimeStamp { get; set; }

    long? UserIsn { get; set; }

    IUserCl UserCl { get; set; }

    string OperComment { get; set; }

    IProtName ProtName { get; set; }

    long? IsnProtInfo { get; set; }

    IProtInfo ProtInfo { get; set; }
}

internal class Prot : KeyedEntity, IProt
{
    public string TableId { get; set; }

    public string OperId { get; set; }

    public string SuboperId { get; set; }

    public string OperDescribe { get; set; }

    public long? RefIsn { get; set; }

    public DateTime? TimeStamp { get; set; }

    public long? UserIsn { get; set; }

    [ForeignKey(nameof(UserIsn))]
    public UserCl UserCl { get; set; }

    IUserCl IProt.UserCl { get => UserCl; set => UserCl = (UserCl)value; }

    public string OperComment { get; set; }

    [ForeignKey("TableId,OperId,SuboperId")]
    public ProtName ProtName { get; set; }

    IProtName IProt.ProtName { get => ProtName; set => ProtName = (ProtName)value; }

    public long? IsnProtInfo { get; set; }

    [ForeignKey(nameof(IsnProtInfo))]
    public ProtInfo ProtInfo { get; set; }

    IProtInfo IProt.ProtInfo { get => ProtInfo; set => ProtInfo = (ProtInfo)value; }
}
