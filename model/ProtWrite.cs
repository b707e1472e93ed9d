/*
 * Defines an entity that repeats Prot's operation columns: TableId, OperId, SuboperId,
 * OperDescribe, RefIsn, OperComment, UserIsn and IsnProtInfo. It has no TimeStamp and no
 * navigation at all, so a row is built from ids and strings only.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IProtWrite : IKeyedEntity
{
    Guid Id { get; set; }

    string TableId { get; set; }

    string OperId { get; set; }

    string SuboperId { get; set; }

    string OperDescribe { get; set; }

    long? RefIsn { get; set; }

    string OperComment { get; set; }

    long? UserIsn { get; set; }

    long? IsnProtInfo { get; set; }
}

[Display(Name = "ProtWrite_name", ResourceType = typeof(Resources))]
internal class ProtWrite : KeyedEntity, IProtWrite
{
    /// <summary>
    /// Id is the only key, so two rows with identical operation columns are still distinct as long
    /// as their Ids differ.
    /// </summary>
    [Display(Name = "ProtWrite_Id_name", ResourceType = typeof(Resources))]
    [Key]
    public Guid Id { get; set; }

    [Display(Name = "ProtWrite_TableId_name", ResourceType = typeof(Resources))]
    public string TableId { get; set; }

    [Display(Name = "ProtWrite_OperId_name", ResourceType = typeof(Resources))]
    public string OperId { get; set; }

    [Display(Name = "ProtWrite_SuboperId_name", ResourceType = typeof(Resources))]
    public string SuboperId { get; set; }

    [Display(Name = "ProtWrite_OperDescribe_name", ResourceType = typeof(Resources))]
    public string OperDescribe { get; set; }

    /// <summary>
    /// RefIsn, UserIsn and IsnProtInfo are bare ids here. Prot binds UserIsn and IsnProtInfo to
    /// navigations, but this type does not.
    /// </summary>
    [Display(Name = "ProtWrite_RefIsn_name", ResourceType = typeof(Resources))]
    public long? RefIsn { get; set; }

    [Display(Name = "ProtWrite_OperComment_name", ResourceType = typeof(Resources))]
    public string OperComment { get; set; }

    [Display(Name = "ProtWrite_UserIsn_name", ResourceType = typeof(Resources))]
    public long? UserIsn { get; set; }

    [Display(Name = "ProtWrite_IsnProtInfo_name", ResourceType = typeof(Resources))]
    public long? IsnProtInfo { get; set; }
}
