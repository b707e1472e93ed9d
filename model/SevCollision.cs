/*
 * Maps an entity whose only own column is the string key CollisionCode, so each code can appear
 * once. Its Display keys resolve against Resources.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISevCollision : IKeyedEntity
{
    string CollisionCode { get; set; }
}

[Display(Name = "SevCollision_name", ResourceType = typeof(Resources))]
internal class SevCollision : KeyedEntity, ISevCollision
{
    [Display(Name = "SevCollision_CollisionCode_name", ResourceType = typeof(Resources))]
    [Key]
    public string CollisionCode { get; set; }
}
