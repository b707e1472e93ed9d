using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ITempRc : IKeyedEntity
{
    long? InsWho { get; set; }
}

[Display(Name = "TempRc_name", ResourceType = typeof(Resources))]
internal class TempRc : KeyedEntity, ITempRc
{
    [Display(Name = "TempRc_InsWho_name", ResourceType = typeof(Resources))]
    public long? InsWho { get; set; }
}
