using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ICabinet : IKeyedEntity
{
    long? IsnCabinet { get; set; }

    string Due { get; set; }
}

internal class Cabinet : KeyedEntity, ICabinet
{
    [Key]
    public long? IsnCabinet { get; set; }

    public string Due { get; set; }
}
