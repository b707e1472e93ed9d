/*
 * Row model keyed by IsnPeriodicity, holding a Name and a Deleted column. NtfySubscription points
 * at it through its own IsnPeriodicity foreign key.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface INtfyPeriodicity : IKeyedEntity
{
    long? IsnPeriodicity { get; set; }

    long? Deleted { get; set; }

    string Name { get; set; }
}

[Display(Name = "NtfyPeriodicity_name", ResourceType = typeof(Resources))]
internal class NtfyPeriodicity : KeyedEntity, INtfyPeriodicity
{
    [Display(Name = "NtfyPeriodicity_IsnPeriodicity_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnPeriodicity { get; set; }

    /// <summary>
    /// Deleted is a stored column, not a removal: setting it leaves the row in the table, where
    /// subscriptions can still reference it.
    /// </summary>
    [Display(Name = "NtfyPeriodicity_Deleted_name", ResourceType = typeof(Resources))]
    public long? Deleted { get; set; }

    [Display(Name = "NtfyPeriodicity_Name_name", ResourceType = typeof(Resources))]
    public string Name { get; set; }
}
