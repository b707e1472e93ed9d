using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IBufMessage : IKeyedEntity
{
    long? IsnFolder { get; set; }

    long? IsnMessage { get; set; }
}

internal class BufMessage : KeyedEntity, IBufMessage
{
    public long? IsnFolder { get; set; }

    public long? IsnMessage { get; set; }
}
