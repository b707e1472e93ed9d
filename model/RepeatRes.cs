using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRepeatRes : IKeyedEntity
{
    long? IsnActiveResolution { get; set; }
}

internal class RepeatRes : KeyedEntity, IRepeatRes
{
    public long? IsnActiveResolution { get; set; }
}
