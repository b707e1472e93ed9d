/*
 * Declares a stored entity whose only column is its nullable long key, IsnRdsExport, with a
 * localized display name from Resources.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRdsExport : IKeyedEntity
{
    long? IsnRdsExport { get; set; }
}

[Display(Name = "RdsExport_name", ResourceType = typeof(Resources))]
internal class RdsExport : KeyedEntity, IRdsExport
{
    [Display(Name = "RdsExport_IsnRdsExport_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnRdsExport { get; set; }
}
