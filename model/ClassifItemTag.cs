using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IClassifItemTag : IKeyedEntity
{
    long? IsnOwner { get; set; }

    long? KindOwner { get; set; }

    IKeyedEntity Owner { get; set; }
}

[Display(Name = "ClassifItemTag_name", ResourceType = typeof(Resources))]
internal class ClassifItemTag : KeyedEntity, IClassifItemTag
{
    [Display(Name = "ClassifItemTag_IsnOwner_name", ResourceType = typeof(Resources))]
    public long? IsnOwner { get; set; }

    [Display(Name = "ClassifItemTag_KindOwner_name", ResourceType = typeof(Resources))]
    public long? KindOwner { get; set; }

    [NotMapped]
    public IKeyedEntity Owner { get; set; }
}
