using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IClassifTagCl : IKeyedEntity
{
    long? IsnClassifTag { get; set; }

    string ClassifId { get; set; }

    long? OrderNum { get; set; }
}

[Display(Name = "ClassifTagCl_name", ResourceType = typeof(Resources))]
internal class ClassifTagCl : KeyedEntity, IClassifTagCl
{
    [Display(Name = "ClassifTagCl_IsnClassifTag_name", ResourceType = typeof(Resources))]
    public long? IsnClassifTag { get; set; }

    [Display(Name = "ClassifTagCl_ClassifId_name", ResourceType = typeof(Resources))]
    public string ClassifId { get; set; }

    [Display(Name = "ClassifTagCl_OrderNum_name", ResourceType = typeof(Resources))]
    public long? OrderNum { get; set; }
}
