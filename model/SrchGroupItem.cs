using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISrchGroupItem : IKeyedEntity
{
    long? IsnGroup { get; set; }

    long? Weight { get; set; }
}

internal class SrchGroupItem : KeyedEntity, ISrchGroupItem
{
    public long? IsnGroup { get; set; }

    public long? Weight { get; set; }
}
