using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface INtfyPeriodicity : IKeyedEntity
{
    long? IsnPeriodicity { get; set; }
}

[Display(Name = "NtfyPeriodicity_name", ResourceType = typeof(Resources))]
internal class NtfyPeriodicity : KeyedEntity, INtfyPeriodicity
{
    [Display(Name = "NtfyPeriodicity_IsnPeriodicity_name", ResourceType = typeof(Resources))]
    public long? IsnPeriodicity { get; set; }
}
