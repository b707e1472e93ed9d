using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjRefRubric : IKeyedEntity
{
    long? IsnRefPrj { get; set; }

    long? IsnPrjRefRubric { get; set; }

    long? Ordernum { get; set; }
}

internal class PrjRefRubric : KeyedEntity, IPrjRefRubric
{
    public long? IsnRefPrj { get; set; }

    [Key]
    public long? IsnPrjRefRubric { get; set; }

    public long? Ordernum { get; set; }
}
