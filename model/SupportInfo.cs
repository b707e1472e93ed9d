/*
 * Entity keyed by IsnSupportInfo that records who inserted and updated a row and when, through
 * InsWho/UpdWho and InsDate/UpdDate. It has no navigations, every field is nullable, and nothing
 * in the class fills these values.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISupportInfo : IKeyedEntity
{
    long? IsnSupportInfo { get; set; }

    long? InsWho { get; set; }

    long? UpdWho { get; set; }

    DateTime? InsDate { get; set; }

    DateTime? UpdDate { get; set; }
}

[Display(Name = "SupportInfo_name", ResourceType = typeof(Resources))]
internal class SupportInfo : KeyedEntity, ISupportInfo
{
    /// <summary>
    /// [Key] makes this nullable id the primary key, and the display name comes from the Resources
    /// entry named here.
    /// </summary>
    [Display(Name = "SupportInfo_IsnSupportInfo_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnSupportInfo { get; set; }

    [Display(Name = "SupportInfo_InsWho_name", ResourceType = typeof(Resources))]
    public long? InsWho { get; set; }

    [Display(Name = "SupportInfo_UpdWho_name", ResourceType = typeof(Resources))]
    public long? UpdWho { get; set; }

    [Display(Name = "SupportInfo_InsDate_name", ResourceType = typeof(Resources))]
    public DateTime? InsDate { get; set; }

    [Display(Name = "SupportInfo_UpdDate_name", ResourceType = typeof(Resources))]
    public DateTime? UpdDate { get; set; }
}
