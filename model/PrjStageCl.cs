using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjStageCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }
}

internal class PrjStageCl : KeyedEntity, IPrjStageCl
{
    public long? IsnLclassif { get; set; }
}
