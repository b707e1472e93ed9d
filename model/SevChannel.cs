using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISevChannel : IKeyedEntity
{
    long? IsnLclassif { get; set; }
}

internal class SevChannel : KeyedEntity, ISevChannel
{
    public long? IsnLclassif { get; set; }
}
