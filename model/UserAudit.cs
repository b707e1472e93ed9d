/*
 * Entity for one user event keyed by IsnEvent. IsnUser names the UserCl the event concerns, IsnWho
 * holds a second id, and EventDate and an EventKind value complete the record, along with the
 * related RefFile rows.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserAudit : IKeyedEntity
{
    long? IsnEvent { get; set; }

    long IsnUser { get; set; }

    long? IsnWho { get; set; }

    DateTime? EventDate { get; set; }

    UserAuditEventKind? EventKind { get; set; }

    IUserCl UserUserCl { get; set; }

    ICollection<IRefFile> RefFiles { get; set; }
}

[Display(Name = "UserAudit_name", ResourceType = typeof(Resources))]
internal class UserAudit : KeyedEntity, IUserAudit
{
    [Display(Name = "UserAudit_IsnEvent_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnEvent { get; set; }

    /// <summary>
    /// IsnUser is non-nullable and is the foreign key for UserUserCl, so every row must point at a
    /// UserCl, and a new instance starts at 0 until it is set.
    /// </summary>
    [Display(Name = "UserAudit_IsnUser_name", ResourceType = typeof(Resources))]
    public long IsnUser { get; set; }

    [Display(Name = "UserAudit_IsnWho_name", ResourceType = typeof(Resources))]
    public long? IsnWho { get; set; }

    [Display(Name = "UserAudit_EventDate_name", ResourceType = typeof(Resources))]
    public DateTime? EventDate { get; set; }

    [Display(Name = "UserAudit_EventKind_name", ResourceType = typeof(Resources))]
    public UserAuditEventKind? EventKind { get; set; }

    [ForeignKey(nameof(IsnUser))]
    public UserCl UserUserCl { get; set; }

    IUserCl IUserAudit.UserUserCl { get => UserUserCl; set => UserUserCl = (UserCl)value; }

    /// <summary>
    /// On a collection, [ForeignKey] names the key property on RefFile, so RefFile.IsnObject holds
    /// this row's IsnEvent.
    /// </summary>
    [ForeignKey("IsnObject")]
    public List<RefFile> RefFiles { get; set; } = new();

    /// <summary>
    /// Each read wraps RefFiles in a new adapter, and each write copies the items into a new List;
    /// an item that is not a RefFile throws InvalidCastException.
    /// </summary>
    ICollection<IRefFile> IUserAudit.RefFiles { get => new CollectionAdapter<RefFile, IRefFile>(RefFiles); set => RefFiles = value?.Cast<RefFile>().ToList(); }
}
