using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IProlongation : IKeyedEntity
{
    long? IsnResolution { get; set; }
}

internal class Prolongation : KeyedEntity, IProlongation
{
    public long? IsnResolution { get; set; }
}
