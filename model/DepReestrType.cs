/*
 * Maps an entity whose only column is its nullable key IsnDepReestrType, exposed through
 * IDepReestrType; the internal class adds the key marker and a display name from the Resources
 * class.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDepReestrType : IKeyedEntity
{
    long? IsnDepReestrType { get; set; }
}

[Display(Name = "DepReestrType_name", ResourceType = typeof(Resources))]
internal class DepReestrType : KeyedEntity, IDepReestrType
{
    [Display(Name = "DepReestrType_IsnDepReestrType_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnDepReestrType { get; set; }
}
