using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IBrirariaObject : IKeyedEntity
{
}

internal class BrirariaObject : KeyedEntity, IBrirariaObject
{
}
