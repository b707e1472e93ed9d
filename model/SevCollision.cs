using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISevCollision : IKeyedEntity
{
    string CollisionCode { get; set; }
}

internal class SevCollision : KeyedEntity, ISevCollision
{
    public string CollisionCode { get; set; }
}
