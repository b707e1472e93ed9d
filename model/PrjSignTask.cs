using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjSignTask : IKeyedEntity
{
    long? KindObj { get; set; }

    long? IsnObj { get; set; }
}

internal class PrjSignTask : KeyedEntity, IPrjSignTask
{
    public long? KindObj { get; set; }

    public long? IsnObj { get; set; }
}
