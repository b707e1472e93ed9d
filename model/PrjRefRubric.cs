using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjRefRubric : IKeyedEntity
{
    long? IsnRefPrj { get; set; }

    long? IsnPrjRefRubric { get; set; }

    long? Ordernum { get; set; }

    IPrjRc PrjRc { get; set; }
}

internal class PrjRefRubric : KeyedEntity, IPrjRefRubric
{
    public long? IsnRefPrj { get; set; }

    [Key]
    public long? IsnPrjRefRubric { get; set; }

    public long? Ordernum { get; set; }

    [ForeignKey(nameof(IsnRefPrj))]
    public PrjRc PrjRc { get; set; }

    IPrjRc IPrjRefRubric.PrjRc { get => PrjRc; set => PrjRc = (PrjRc)value; }
}
