/*
 * Defines an entity in which each row names an operation by TableId, OperId and SuboperId, along
 * with a RefIsn, a TimeStamp, the acting user and a comment. Three navigations hang off it: UserCl
 * through UserIsn, ProtName through the three operation ids together, and ProtInfo through
 * IsnProtInfo. IProt exposes each of these through an explicit member that casts to the concrete
 * class, so only the model's own types or null can be assigned.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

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

[Display(Name = "Prot_name", ResourceType = typeof(Resources))]
internal class Prot : KeyedEntity, IProt
{
    [Display(Name = "Prot_TableId_name", ResourceType = typeof(Resources))]
    public string TableId { get; set; }

    [Display(Name = "Prot_OperId_name", ResourceType = typeof(Resources))]
    public string OperId { get; set; }

    [Display(Name = "Prot_SuboperId_name", ResourceType = typeof(Resources))]
    public string SuboperId { get; set; }

    [Display(Name = "Prot_OperDescribe_name", ResourceType = typeof(Resources))]
    public string OperDescribe { get; set; }

    [Display(Name = "Prot_RefIsn_name", ResourceType = typeof(Resources))]
    public long? RefIsn { get; set; }

    [Display(Name = "Prot_TimeStamp_name", ResourceType = typeof(Resources))]
    public DateTime? TimeStamp { get; set; }

    [Display(Name = "Prot_UserIsn_name", ResourceType = typeof(Resources))]
    public long? UserIsn { get; set; }

    [ForeignKey(nameof(UserIsn))]
    public UserCl UserCl { get; set; }

    IUserCl IProt.UserCl { get => UserCl; set => UserCl = (UserCl)value; }

    [Display(Name = "Prot_OperComment_name", ResourceType = typeof(Resources))]
    public string OperComment { get; set; }

    /// <summary>
    /// This is a composite foreign key whose three columns are listed in the same order as
    /// ProtName's primary key: TableId, OperId, SuboperId. A row links only when all three match,
    /// and reordering either list would pair the wrong columns.
    /// </summary>
    [ForeignKey("TableId,OperId,SuboperId")]
    public ProtName ProtName { get; set; }

    IProtName IProt.ProtName { get => ProtName; set => ProtName = (ProtName)value; }

    [Display(Name = "Prot_IsnProtInfo_name", ResourceType = typeof(Resources))]
    public long? IsnProtInfo { get; set; }

    [ForeignKey(nameof(IsnProtInfo))]
    public ProtInfo ProtInfo { get; set; }

    IProtInfo IProt.ProtInfo { get => ProtInfo; set => ProtInfo = (ProtInfo)value; }
}
