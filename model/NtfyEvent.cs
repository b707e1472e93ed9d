/*
 * Single-column entity: IsnEvent is both its primary key and its only declared property, so each
 * row records one distinct value.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface INtfyEvent : IKeyedEntity
{
    long? IsnEvent { get; set; }
}

[Display(Name = "NtfyEvent_name", ResourceType = typeof(Resources))]
internal class NtfyEvent : KeyedEntity, INtfyEvent
{
    [Display(Name = "NtfyEvent_IsnEvent_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnEvent { get; set; }
}
