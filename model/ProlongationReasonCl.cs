using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IProlongationReasonCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? Weight { get; set; }
}

[Display(Name = "ProlongationReasonCl_name", ResourceType = typeof(Resources))]
internal class ProlongationReasonCl : KeyedEntity, IProlongationReasonCl
{
    [Display(Name = "ProlongationReasonCl_IsnLclassif_name", ResourceType = typeof(Resources))]
    public long? IsnLclassif { get; set; }

    [Display(Name = "ProlongationReasonCl_Weight_name", ResourceType = typeof(Resources))]
    public long? Weight { get; set; }
}
