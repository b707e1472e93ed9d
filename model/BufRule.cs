using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IBufRule : IKeyedEntity
{
    long? IsnFolder { get; set; }
}

internal class BufRule : KeyedEntity, IBufRule
{
    public long? IsnFolder { get; set; }
}
