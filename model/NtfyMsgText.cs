/*
 * Entity with one declared column, IsnNtfyMsgText, which is also its primary key. Anything else it
 * carries comes from KeyedEntity.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface INtfyMsgText : IKeyedEntity
{
    long? IsnNtfyMsgText { get; set; }
}

[Display(Name = "NtfyMsgText_name", ResourceType = typeof(Resources))]
internal class NtfyMsgText : KeyedEntity, INtfyMsgText
{
    [Display(Name = "NtfyMsgText_IsnNtfyMsgText_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnNtfyMsgText { get; set; }
}
