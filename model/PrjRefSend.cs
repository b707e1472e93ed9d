using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjRefSend : IKeyedEntity
{
    long? IsnRefDoc { get; set; }

    long? IsnPrjRefSend { get; set; }

    long? Ordernum { get; set; }

    IPrjRc PrjRc { get; set; }
}

internal class PrjRefSend : KeyedEntity, IPrjRefSend
{
    public long? IsnRefDoc { get; set; }

    [Key]
    public long? IsnPrjRefSend { get; set; }

    public long? Ordernum { get; set; }

    [ForeignKey(nameof(IsnRefDoc))]
    public PrjRc PrjRc { get; set; }

    IPrjRc IPrjRefSend.PrjRc { get => PrjRc; set => PrjRc = (PrjRc)value; }
}
