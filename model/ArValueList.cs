using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IArValueList : IKeyedEntity
{
    long? IsnArValueList { get; set; }

    long? IsnArDescript { get; set; }

    string Value { get; set; }
}

[Display(Name = "ArValueList_name", ResourceType = typeof(Resources))]
internal class ArValueList : KeyedEntity, IArValueList
{
    [Display(Name = "ArValueList_IsnArValueList_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnArValueList { get; set; }

    [Display(Name = "ArValueList_IsnArDescript_name", ResourceType = typeof(Resources))]
    public long? IsnArDescript { get; set; }

    [Display(Name = "ArValueList_Value_name", ResourceType = typeof(Resources))]
    public string Value { get; set; }
}
