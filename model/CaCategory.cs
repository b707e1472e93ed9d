using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ICaCategory : IKeyedEntity
{
    long? IsnCaCategory { get; set; }
}

[Display(Name = "CaCategory_name", ResourceType = typeof(Resources))]
internal class CaCategory : KeyedEntity, ICaCategory
{
    [Display(Name = "CaCategory_IsnCaCategory_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnCaCategory { get; set; }
}
