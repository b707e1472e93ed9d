using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IAppHost : IKeyedEntity
{
    long? IsnAppHost { get; set; }
}

[Display(Name = "AppHost_name", ResourceType = typeof(Resources))]
internal class AppHost : KeyedEntity, IAppHost
{
    [Display(Name = "AppHost_IsnAppHost_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnAppHost { get; set; }
}
