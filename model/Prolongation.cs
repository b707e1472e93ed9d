using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IProlongation : IKeyedEntity
{
    long? IsnResolution { get; set; }
}

[Display(Name = "Prolongation_name", ResourceType = typeof(Resources))]
internal class Prolongation : KeyedEntity, IProlongation
{
    [Display(Name = "Prolongation_IsnResolution_name", ResourceType = typeof(Resources))]
    public long? IsnResolution { get; set; }
}
