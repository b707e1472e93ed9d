/*
 * Maps an entry keyed by IsnDosRubric within one dossier that holds a DueRubric string, an
 * Ordernum and insert and update audit values. Dossier.DosRubrics gathers these entries through
 * the Dossier navigation.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDosRubric : IKeyedEntity
{
    long? IsnDossier { get; set; }

    long? IsnDosRubric { get; set; }

    long? Ordernum { get; set; }

    IDossier Dossier { get; set; }

    long? InsWho { get; set; }

    long? UpdWho { get; set; }

    DateTime? InsDate { get; set; }

    DateTime? UpdDate { get; set; }

    string DueRubric { get; set; }
}

[Display(Name = "DosRubric_name", ResourceType = typeof(Resources))]
internal class DosRubric : KeyedEntity, IDosRubric
{
    [Display(Name = "DosRubric_IsnDossier_name", ResourceType = typeof(Resources))]
    public long? IsnDossier { get; set; }

    [Display(Name = "DosRubric_IsnDosRubric_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnDosRubric { get; set; }

    /// <summary>
    /// Ordernum is a stored value only. The list on Dossier is not sorted by this type, so any
    /// ordering by Ordernum has to be applied where the rows are read.
    /// </summary>
    [Display(Name = "DosRubric_Ordernum_name", ResourceType = typeof(Resources))]
    public long? Ordernum { get; set; }

    /// <summary>
    /// ForeignKey binds this navigation to IsnDossier, and InverseProperty("Dossier") on
    /// Dossier.DosRubrics pairs with it by name.
    /// </summary>
    [ForeignKey(nameof(IsnDossier))]
    public Dossier Dossier { get; set; }

    /// <summary>
    /// The cast means any IDossier that is not the concrete Dossier throws InvalidCastException.
    /// </summary>
    IDossier IDosRubric.Dossier { get => Dossier; set => Dossier = (Dossier)value; }

    [Display(Name = "DosRubric_InsWho_name", ResourceType = typeof(Resources))]
    public long? InsWho { get; set; }

    [Display(Name = "DosRubric_UpdWho_name", ResourceType = typeof(Resources))]
    public long? UpdWho { get; set; }

    [Display(Name = "DosRubric_InsDate_name", ResourceType = typeof(Resources))]
    public DateTime? InsDate { get; set; }

    [Display(Name = "DosRubric_UpdDate_name", ResourceType = typeof(Resources))]
    public DateTime? UpdDate { get; set; }

    [Display(Name = "DosRubric_DueRubric_name", ResourceType = typeof(Resources))]
    public string DueRubric { get; set; }
}
