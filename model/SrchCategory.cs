using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISrchCategory : IKeyedEntity
{
    long? IsnNode { get; set; }

    long? IsnHighNode { get; set; }

    long? Weight { get; set; }
}

internal class SrchCategory : KeyedEntity, ISrchCategory
{
    public long? IsnNode { get; set; }

    public long? IsnHighNode { get; set; }

    public long? Weight { get; set; }
}
