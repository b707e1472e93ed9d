/*
 * Maps an entity whose only own column is IsnSevSyncReport, its primary key, with a Display label
 * taken from Resources.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISevSyncReport : IKeyedEntity
{
    long? IsnSevSyncReport { get; set; }
}

[Display(Name = "SevSyncReport_name", ResourceType = typeof(Resources))]
internal class SevSyncReport : KeyedEntity, ISevSyncReport
{
    [Display(Name = "SevSyncReport_IsnSevSyncReport_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnSevSyncReport { get; set; }
}
