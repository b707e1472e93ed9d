using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IBufUserFolder : IKeyedEntity
{
    long? IsnFolder { get; set; }

    long? IsnUser { get; set; }
}

internal class BufUserFolder : KeyedEntity, IBufUserFolder
{
    public long? IsnFolder { get; set; }

    public long? IsnUser { get; set; }
}
