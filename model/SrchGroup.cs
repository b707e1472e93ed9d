using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISrchGroup : IKeyedEntity
{
    long? IsnGroup { get; set; }

    long? Weight { get; set; }
}

internal class SrchGroup : KeyedEntity, ISrchGroup
{
    public long? IsnGroup { get; set; }

    public long? Weight { get; set; }
}
