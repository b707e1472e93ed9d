/*
 * Defines a small entity keyed by IsnCitStat that stores InsWho and UpdWho values, with no
 * navigations to other entities.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ICitizenStatus : IKeyedEntity
{
    long? IsnCitStat { get; set; }

    long? InsWho { get; set; }

    long? UpdWho { get; set; }
}

[Display(Name = "CitizenStatus_name", ResourceType = typeof(Resources))]
internal class CitizenStatus : KeyedEntity, ICitizenStatus
{
    /// <summary>
    /// [Key] picks this property explicitly instead of leaving it to EF Core's convention, which
    /// looks for a property named Id or CitizenStatusId.
    /// </summary>
    [Display(Name = "CitizenStatus_IsnCitStat_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnCitStat { get; set; }

    [Display(Name = "CitizenStatus_InsWho_name", ResourceType = typeof(Resources))]
    public long? InsWho { get; set; }

    [Display(Name = "CitizenStatus_UpdWho_name", ResourceType = typeof(Resources))]
    public long? UpdWho { get; set; }
}
