using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IArCls : IKeyedEntity
{
    long? IsnLclassif { get; set; }
}

[Display(Name = "ArCls_name", ResourceType = typeof(Resources))]
internal class ArCls : KeyedEntity, IArCls
{
    [Display(Name = "ArCls_IsnLclassif_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnLclassif { get; set; }
}
