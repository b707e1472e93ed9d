using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IResolutionPrjCopy : IKeyedEntity
{
    long? IsnResolution { get; set; }
}

internal class ResolutionPrjCopy : KeyedEntity, IResolutionPrjCopy
{
    public long? IsnResolution { get; set; }
}
