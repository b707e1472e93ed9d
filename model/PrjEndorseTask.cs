using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjEndorseTask : IKeyedEntity
{
    long? KindObj { get; set; }

    long? IsnObj { get; set; }

    long? IsnPrjVisaSign { get; set; }

    IPrjVisaSign PrjVisaSign { get; set; }
}

[Display(Name = "PrjEndorseTask_name", ResourceType = typeof(Resources))]
internal class PrjEndorseTask : KeyedEntity, IPrjEndorseTask
{
    [Display(Name = "PrjEndorseTask_KindObj_name", ResourceType = typeof(Resources))]
    public long? KindObj { get; set; }

    [Display(Name = "PrjEndorseTask_IsnObj_name", ResourceType = typeof(Resources))]
    public long? IsnObj { get; set; }

    [Display(Name = "PrjEndorseTask_IsnPrjVisaSign_name", ResourceType = typeof(Resources))]
    public long? IsnPrjVisaSign { get; set; }

    [ForeignKey(nameof(IsnPrjVisaSign))]
    public PrjVisaSign PrjVisaSign { get; set; }

    IPrjVisaSign IPrjEndorseTask.PrjVisaSign { get => PrjVisaSign; set => PrjVisaSign = (PrjVisaSign)value; }
}
