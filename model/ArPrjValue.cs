using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IArPrjValue : IKeyedEntity
{
    long? IsnPrj { get; set; }

    IPrjRc PrjRc { get; set; }

    long? IsnObject { get; set; }

    string CharValue { get; set; }
}

[Display(Name = "ArPrjValue_name", ResourceType = typeof(Resources))]
internal class ArPrjValue : KeyedEntity, IArPrjValue
{
    [Display(Name = "ArPrjValue_IsnPrj_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnPrj { get; set; }

    [ForeignKey(nameof(IsnPrj))]
    public PrjRc PrjRc { get; set; }

    IPrjRc IArPrjValue.PrjRc { get => PrjRc; set => PrjRc = (PrjRc)value; }

    [Display(Name = "ArPrjValue_IsnObject_name", ResourceType = typeof(Resources))]
    public long? IsnObject { get; set; }

    [Display(Name = "ArPrjValue_CharValue_name", ResourceType = typeof(Resources))]
    public string CharValue { get; set; }
}
