using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjRefSend : IKeyedEntity
{
    long? IsnRefDoc { get; set; }

    long? IsnPrjRefSend { get; set; }

    long? Ordernum { get; set; }
}

internal class PrjRefSend : KeyedEntity, IPrjRefSend
{
    public long? IsnRefDoc { get; set; }

    [Key]
    public long? IsnPrjRefSend { get; set; }

    public long? Ordernum { get; set; }
}
