using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IReestrNew : IKeyedEntity
{
    long? IsnDelivery { get; set; }

    long? IsnReestr { get; set; }
}

internal class ReestrNew : KeyedEntity, IReestrNew
{
    public long? IsnDelivery { get; set; }

    public long? IsnReestr { get; set; }
}
