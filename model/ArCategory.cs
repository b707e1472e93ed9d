using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IArCategory : IKeyedEntity
{
    long? IsnNode { get; set; }

    string Due { get; set; }

    long? IsnHighNode { get; set; }

    long? Weight { get; set; }
}

internal class ArCategory : KeyedEntity, IArCategory
{
    public long? IsnNode { get; set; }

    public string Due { get; set; }

    public long? IsnHighNode { get; set; }

    public long? Weight { get; set; }
}
