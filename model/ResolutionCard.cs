using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IResolutionCard : IKeyedEntity
{
    long? IsnResolution { get; set; }
}

internal class ResolutionCard : KeyedEntity, IResolutionCard
{
    public long? IsnResolution { get; set; }
}
