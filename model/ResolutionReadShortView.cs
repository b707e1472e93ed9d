using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IResolutionReadShortView : IKeyedEntity
{
    long IsnLclassif { get; set; }

    long IsnResolution { get; set; }
}

internal class ResolutionReadShortView : KeyedEntity, IResolutionReadShortView
{
    public long IsnLclassif { get; set; }

    public long IsnResolution { get; set; }
}
