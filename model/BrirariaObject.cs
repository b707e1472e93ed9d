using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IBrirariaObject : IKeyedEntity
{
    long? IsnBrirariaObjects { get; set; }

    string ObjectName { get; set; }

    string Comments { get; set; }
}

internal class BrirariaObject : KeyedEntity, IBrirariaObject
{
    [Key]
    public long? IsnBrirariaObjects { get; set; }

    public string ObjectName { get; set; }

    public string Comments { get; set; }
}
