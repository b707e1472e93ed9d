using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjForum : IKeyedEntity
{
    long? IsnPrj { get; set; }
}

[Display(Name = "PrjForum_name", ResourceType = typeof(Resources))]
internal class PrjForum : KeyedEntity, IPrjForum
{
    [Display(Name = "PrjForum_IsnPrj_name", ResourceType = typeof(Resources))]
    public long? IsnPrj { get; set; }
}
