using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IArClsField : IKeyedEntity
{
    long? IsnField { get; set; }

    long? IsnClsObject { get; set; }
}

[Display(Name = "ArClsField_name", ResourceType = typeof(Resources))]
internal class ArClsField : KeyedEntity, IArClsField
{
    [Display(Name = "ArClsField_IsnField_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnField { get; set; }

    [Display(Name = "ArClsField_IsnClsObject_name", ResourceType = typeof(Resources))]
    public long? IsnClsObject { get; set; }
}
