/*
 * Row model keyed by IsnNtfyIndSubscription, while IsnUser is an ordinary column, so many rows may
 * share one IsnUser. Each row stores a target object and kind, an operation code, a channel, an
 * email address and message texts, plus FormDate and ExecDate timestamps. It declares no
 * navigation properties, so related rows are reached only by querying with these ids.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface INtfyIndSubscription : IKeyedEntity
{
    long? IsnUser { get; set; }

    long? IsnNtfyIndSubscription { get; set; }

    DateTime? FormDate { get; set; }

    long? IsnObject { get; set; }

    long? KindObj { get; set; }

    string OperationCode { get; set; }

    long? TypeChannel { get; set; }

    string Email { get; set; }

    long? IsActive { get; set; }

    string MsgText { get; set; }

    string MsgAddtext { get; set; }

    string Note { get; set; }

    DateTime? ExecDate { get; set; }
}

[Display(Name = "NtfyIndSubscription_name", ResourceType = typeof(Resources))]
internal class NtfyIndSubscription : KeyedEntity, INtfyIndSubscription
{
    /// <summary>
    /// IsnUser is declared before the key but is not part of it. EF Core takes the key from the
    /// [Key] attribute, not from property order.
    /// </summary>
    [Display(Name = "NtfyIndSubscription_IsnUser_name", ResourceType = typeof(Resources))]
    public long? IsnUser { get; set; }

    [Display(Name = "NtfyIndSubscription_IsnNtfyIndSubscription_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnNtfyIndSubscription { get; set; }

    [Display(Name = "NtfyIndSubscription_FormDate_name", ResourceType = typeof(Resources))]
    public DateTime? FormDate { get; set; }

    [Display(Name = "NtfyIndSubscription_IsnObject_name", ResourceType = typeof(Resources))]
    public long? IsnObject { get; set; }

    [Display(Name = "NtfyIndSubscription_KindObj_name", ResourceType = typeof(Resources))]
    public long? KindObj { get; set; }

    /// <summary>
    /// OperationCode is a plain string column here. Unlike in NtfySubscription, no ForeignKey links
    /// it to NtfyOperation, so this model does not check that the code exists.
    /// </summary>
    [Display(Name = "NtfyIndSubscription_OperationCode_name", ResourceType = typeof(Resources))]
    public string OperationCode { get; set; }

    [Display(Name = "NtfyIndSubscription_TypeChannel_name", ResourceType = typeof(Resources))]
    public long? TypeChannel { get; set; }

    [Display(Name = "NtfyIndSubscription_Email_name", ResourceType = typeof(Resources))]
    public string Email { get; set; }

    /// <summary>
    /// IsActive is stored as a nullable long rather than a bool. This class gives no meaning to
    /// null or to any particular number.
    /// </summary>
    [Display(Name = "NtfyIndSubscription_IsActive_name", ResourceType = typeof(Resources))]
    public long? IsActive { get; set; }

    [Display(Name = "NtfyIndSubscription_MsgText_name", ResourceType = typeof(Resources))]
    public string MsgText { get; set; }

    [Display(Name = "NtfyIndSubscription_MsgAddtext_name", ResourceType = typeof(Resources))]
    public string MsgAddtext { get; set; }

    [Display(Name = "NtfyIndSubscription_Note_name", ResourceType = typeof(Resources))]
    public string Note { get; set; }

    [Display(Name = "NtfyIndSubscription_ExecDate_name", ResourceType = typeof(Resources))]
    public DateTime? ExecDate { get; set; }
}
