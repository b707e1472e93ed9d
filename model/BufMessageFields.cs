using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IBufMessageFields : IKeyedEntity
{
    long? IsnMessage { get; set; }
}

internal class BufMessageFields : KeyedEntity, IBufMessageFields
{
    public long? IsnMessage { get; set; }
}
