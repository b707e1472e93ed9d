using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISttext : IKeyedEntity
{
    long? IsnSttext { get; set; }

    long? IsnSttextList { get; set; }

    long? Weight { get; set; }
}

internal class Sttext : KeyedEntity, ISttext
{
    [Key]
    public long? IsnSttext { get; set; }

    public long? IsnSttextList { get; set; }

    public long? Weight { get; set; }
}
