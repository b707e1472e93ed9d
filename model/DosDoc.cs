/*
 * Maps a link row keyed by IsnDosDoc that places one document in one dossier: IsnDoc leads to
 * DocRc and IsnDossier leads to Dossier. It also records a Weight, KindDoc, MainFlag, a note and
 * insert and update audit values. Dossier.DosDocs gathers these rows through the Dossier
 * navigation here, and IDosDoc forwards its two navigation members to the concrete ones.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDosDoc : IKeyedEntity
{
    long? IsnDossier { get; set; }

    long? IsnDosDoc { get; set; }

    long? Weight { get; set; }

    long? IsnDoc { get; set; }

    IDossier Dossier { get; set; }

    IDocRc DocRc { get; set; }

    long? InsWho { get; set; }

    long? UpdWho { get; set; }

    DateTime? InsDate { get; set; }

    DateTime? UpdDate { get; set; }

    long? KindDoc { get; set; }

    long? MainFlag { get; set; }

    string Note { get; set; }
}

[Display(Name = "DosDoc_name", ResourceType = typeof(Resources))]
internal class DosDoc : KeyedEntity, IDosDoc
{
    [Display(Name = "DosDoc_IsnDossier_name", ResourceType = typeof(Resources))]
    public long? IsnDossier { get; set; }

    [Display(Name = "DosDoc_IsnDosDoc_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnDosDoc { get; set; }

    [Display(Name = "DosDoc_Weight_name", ResourceType = typeof(Resources))]
    public long? Weight { get; set; }

    [Display(Name = "DosDoc_IsnDoc_name", ResourceType = typeof(Resources))]
    public long? IsnDoc { get; set; }

    /// <summary>
    /// This is the navigation named by InverseProperty("Dossier") on Dossier.DosDocs, so renaming
    /// it breaks that pairing.
    /// </summary>
    [ForeignKey(nameof(IsnDossier))]
    public Dossier Dossier { get; set; }

    /// <summary>
    /// The cast means any IDossier that is not the concrete Dossier throws InvalidCastException.
    /// </summary>
    IDossier IDosDoc.Dossier { get => Dossier; set => Dossier = (Dossier)value; }

    /// <summary>
    /// The key column for this navigation is IsnDoc, not a property named after DocRc.
    /// </summary>
    [ForeignKey(nameof(IsnDoc))]
    public DocRc DocRc { get; set; }

    /// <summary>
    /// Same cast rule: only a concrete DocRc or null can be assigned.
    /// </summary>
    IDocRc IDosDoc.DocRc { get => DocRc; set => DocRc = (DocRc)value; }

    [Display(Name = "DosDoc_InsWho_name", ResourceType = typeof(Resources))]
    public long? InsWho { get; set; }

    [Display(Name = "DosDoc_UpdWho_name", ResourceType = typeof(Resources))]
    public long? UpdWho { get; set; }

    [Display(Name = "DosDoc_InsDate_name", ResourceType = typeof(Resources))]
    public DateTime? InsDate { get; set; }

    [Display(Name = "DosDoc_UpdDate_name", ResourceType = typeof(Resources))]
    public DateTime? UpdDate { get; set; }

    [Display(Name = "DosDoc_KindDoc_name", ResourceType = typeof(Resources))]
    public long? KindDoc { get; set; }

    [Display(Name = "DosDoc_MainFlag_name", ResourceType = typeof(Resources))]
    public long? MainFlag { get; set; }

    [Display(Name = "DosDoc_Note_name", ResourceType = typeof(Resources))]
    public string Note { get; set; }
}
