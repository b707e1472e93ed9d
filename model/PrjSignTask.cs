using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjSignTask : IKeyedEntity
{
    long? KindObj { get; set; }

    long? IsnObj { get; set; }
}

[Display(Name = "PrjSignTask_name", ResourceType = typeof(Resources))]
internal class PrjSignTask : KeyedEntity, IPrjSignTask
{
    [Display(Name = "PrjSignTask_KindObj_name", ResourceType = typeof(Resources))]
    public long? KindObj { get; set; }

    [Display(Name = "PrjSignTask_IsnObj_name", ResourceType = typeof(Resources))]
    public long? IsnObj { get; set; }
}
