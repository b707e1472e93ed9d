/*
 * Maps a classifier entry for project stages, keyed by IsnLclassif. It holds a name (ClassifName),
 * a numeric PrjStage value and the usual insert/update audit columns. It has no navigations and no
 * logic, and the audit fields are never filled by this class, so whoever saves the row must set
 * them.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjStageCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? InsWho { get; set; }

    long? UpdWho { get; set; }

    DateTime? InsDate { get; set; }

    DateTime? UpdDate { get; set; }

    string ClassifName { get; set; }

    long? PrjStage { get; set; }
}

[Display(Name = "PrjStageCl_name", ResourceType = typeof(Resources))]
internal class PrjStageCl : KeyedEntity, IPrjStageCl
{
    [Display(Name = "PrjStageCl_IsnLclassif_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnLclassif { get; set; }

    /// <summary>
    /// Audit columns recording who created or last changed the entry, and when.
    /// </summary>
    [Display(Name = "PrjStageCl_InsWho_name", ResourceType = typeof(Resources))]
    public long? InsWho { get; set; }

    [Display(Name = "PrjStageCl_UpdWho_name", ResourceType = typeof(Resources))]
    public long? UpdWho { get; set; }

    [Display(Name = "PrjStageCl_InsDate_name", ResourceType = typeof(Resources))]
    public DateTime? InsDate { get; set; }

    [Display(Name = "PrjStageCl_UpdDate_name", ResourceType = typeof(Resources))]
    public DateTime? UpdDate { get; set; }

    [Display(Name = "PrjStageCl_ClassifName_name", ResourceType = typeof(Resources))]
    public string ClassifName { get; set; }

    /// <summary>
    /// A plain number with no relationship declared in this class.
    /// </summary>
    [Display(Name = "PrjStageCl_PrjStage_name", ResourceType = typeof(Resources))]
    public long? PrjStage { get; set; }
}
