using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjStageCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }
}

[Display(Name = "PrjStageCl_name", ResourceType = typeof(Resources))]
internal class PrjStageCl : KeyedEntity, IPrjStageCl
{
    [Display(Name = "PrjStageCl_IsnLclassif_name", ResourceType = typeof(Resources))]
    public long? IsnLclassif { get; set; }
}
