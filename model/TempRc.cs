using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ITempRc : IKeyedEntity
{
    long? InsWho { get; set; }

    long? UpdWho { get; set; }

    DateTime? InsDate { get; set; }

    DateTime? UpdDate { get; set; }
}

[Display(Name = "TempRc_name", ResourceType = typeof(Resources))]
internal class TempRc : KeyedEntity, ITempRc
{
    [Display(Name = "TempRc_InsWho_name", ResourceType = typeof(Resources))]
    public long? InsWho { get; set; }

    [Display(Name = "TempRc_UpdWho_name", ResourceType = typeof(Resources))]
    public long? UpdWho { get; set; }

    [Display(Name = "TempRc_InsDate_name", ResourceType = typeof(Resources))]
    public DateTime? InsDate { get; set; }

    [Display(Name = "TempRc_UpdDate_name", ResourceType = typeof(Resources))]
    public DateTime? UpdDate { get; set; }
}
