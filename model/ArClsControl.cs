using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IArClsControl : IKeyedEntity
{
    long? IsnControl { get; set; }
}

[Display(Name = "ArClsControl_name", ResourceType = typeof(Resources))]
internal class ArClsControl : KeyedEntity, IArClsControl
{
    [Display(Name = "ArClsControl_IsnControl_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnControl { get; set; }
}
