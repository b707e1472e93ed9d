/*
 * Defines a classifier entity keyed by IsnLclassif with a Weight and a ClassifName. It also has
 * audit columns recording who inserted and last updated a row and when, and numeric Deleted and
 * Protected markers.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IProlongationReasonCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? Weight { get; set; }

    long? InsWho { get; set; }

    long? UpdWho { get; set; }

    DateTime? InsDate { get; set; }

    DateTime? UpdDate { get; set; }

    string ClassifName { get; set; }

    long? Deleted { get; set; }

    long? Protected { get; set; }
}

[Display(Name = "ProlongationReasonCl_name", ResourceType = typeof(Resources))]
internal class ProlongationReasonCl : KeyedEntity, IProlongationReasonCl
{
    [Display(Name = "ProlongationReasonCl_IsnLclassif_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnLclassif { get; set; }

    [Display(Name = "ProlongationReasonCl_Weight_name", ResourceType = typeof(Resources))]
    public long? Weight { get; set; }

    /// <summary>
    /// InsWho and UpdWho are plain ids with no navigation to a user row, unlike RefFile, which
    /// binds its matching columns to UserCl.
    /// </summary>
    [Display(Name = "ProlongationReasonCl_InsWho_name", ResourceType = typeof(Resources))]
    public long? InsWho { get; set; }

    [Display(Name = "ProlongationReasonCl_UpdWho_name", ResourceType = typeof(Resources))]
    public long? UpdWho { get; set; }

    [Display(Name = "ProlongationReasonCl_InsDate_name", ResourceType = typeof(Resources))]
    public DateTime? InsDate { get; set; }

    [Display(Name = "ProlongationReasonCl_UpdDate_name", ResourceType = typeof(Resources))]
    public DateTime? UpdDate { get; set; }

    [Display(Name = "ProlongationReasonCl_ClassifName_name", ResourceType = typeof(Resources))]
    public string ClassifName { get; set; }

    /// <summary>
    /// Deleted and Protected are nullable numbers rather than bools, so code testing them must
    /// compare values and handle null separately.
    /// </summary>
    [Display(Name = "ProlongationReasonCl_Deleted_name", ResourceType = typeof(Resources))]
    public long? Deleted { get; set; }

    [Display(Name = "ProlongationReasonCl_Protected_name", ResourceType = typeof(Resources))]
    public long? Protected { get; set; }
}
