using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IArPrjValue : IKeyedEntity
{
    long? IsnPrj { get; set; }

    IPrjRc PrjRc { get; set; }
}

internal class ArPrjValue : KeyedEntity, IArPrjValue
{
    [Key]
    public long? IsnPrj { get; set; }

    [ForeignKey(nameof(IsnPrj))]
    public PrjRc PrjRc { get; set; }

    IPrjRc IArPrjValue.PrjRc { get => PrjRc; set => PrjRc = (PrjRc)value; }
}
