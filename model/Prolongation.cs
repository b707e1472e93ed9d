/*
 * Defines an entity that links to its Resolution through IsnResolution. Each row holds a PlanDate,
 * a PrevPlanDate and an optional IsnProlongationReason id. Both dates are non-nullable, so every
 * row carries a value for each.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IProlongation : IKeyedEntity
{
    long? IsnResolution { get; set; }

    DateTime PlanDate { get; set; }

    DateTime PrevPlanDate { get; set; }

    long? IsnProlongationReason { get; set; }

    IResolution Resolution { get; set; }
}

/// <summary>
/// The key is composite: the resolution id plus PlanDate. A resolution can therefore own many rows
/// but only one per PlanDate value, and saving a second row with the same pair clashes with the
/// existing key.
/// </summary>
[Display(Name = "Prolongation_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(IsnResolution), nameof(PlanDate))]
internal class Prolongation : KeyedEntity, IProlongation
{
    [Display(Name = "Prolongation_IsnResolution_name", ResourceType = typeof(Resources))]
    public long? IsnResolution { get; set; }

    [Display(Name = "Prolongation_PlanDate_name", ResourceType = typeof(Resources))]
    public DateTime PlanDate { get; set; }

    [Display(Name = "Prolongation_PrevPlanDate_name", ResourceType = typeof(Resources))]
    public DateTime PrevPlanDate { get; set; }

    [Display(Name = "Prolongation_IsnProlongationReason_name", ResourceType = typeof(Resources))]
    public long? IsnProlongationReason { get; set; }

    [ForeignKey(nameof(IsnResolution))]
    public Resolution Resolution { get; set; }

    IResolution IProlongation.Resolution { get => Resolution; set => Resolution = (Resolution)value; }
}
