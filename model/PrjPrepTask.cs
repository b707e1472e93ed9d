using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjPrepTask : IKeyedEntity
{
    long? KindObj { get; set; }

    long? IsnObj { get; set; }
}

[Display(Name = "PrjPrepTask_name", ResourceType = typeof(Resources))]
internal class PrjPrepTask : KeyedEntity, IPrjPrepTask
{
    [Display(Name = "PrjPrepTask_KindObj_name", ResourceType = typeof(Resources))]
    public long? KindObj { get; set; }

    [Display(Name = "PrjPrepTask_IsnObj_name", ResourceType = typeof(Resources))]
    public long? IsnObj { get; set; }
}
