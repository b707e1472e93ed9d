using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IBrirariaObject : IKeyedEntity
{
}

[Table("briraria_object")]
public class BrirariaObjectEntity : KeyedEntity, IBrirariaObject
{
}
