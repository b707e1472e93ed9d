/*
 * Maps the dossier record keyed by IsnDossier, with FreeNum, FreeNumSearch, OrderNum, DossierDate,
 * Title, a note, DueOwner, a status and audit values. It is the parent of five child lists:
 * DosDocs, DosRubrics, DosAcls, DosPrjs and DosJournals. Each list pairs through InverseProperty
 * with the Dossier navigation on the child, whose IsnDossier column holds this key. IDossier
 * exposes each list as an ICollection of child interfaces, built on demand over the concrete list.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDossier : IKeyedEntity
{
    long? IsnDossier { get; set; }

    ICollection<IDosDoc> DosDocs { get; set; }

    ICollection<IDosRubric> DosRubrics { get; set; }

    string FreeNum { get; set; }

    long? InsWho { get; set; }

    long? UpdWho { get; set; }

    DateTime? InsDate { get; set; }

    DateTime? UpdDate { get; set; }

    string DueOwner { get; set; }

    long? OrderNum { get; set; }

    DateTime DossierDate { get; set; }

    string FreeNumSearch { get; set; }

    string Title { get; set; }

    string Note { get; set; }

    long? IsnDosStatus { get; set; }

    IDosStatusCl DosStatusCl { get; set; }

    ICollection<IDosAcl> DosAcls { get; set; }

    ICollection<IDosPrj> DosPrjs { get; set; }

    ICollection<IDosJournal> DosJournals { get; set; }
}

[Display(Name = "Dossier_name", ResourceType = typeof(Resources))]
internal class Dossier : KeyedEntity, IDossier
{
    [Display(Name = "Dossier_IsnDossier_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnDossier { get; set; }

    /// <summary>
    /// InverseProperty("Dossier") names the child's navigation, so renaming Dossier on DosDoc or on
    /// the other child types breaks these pairings. The list starts empty, so a new dossier has no
    /// null list to check.
    /// </summary>
    [InverseProperty("Dossier")]
    public List<DosDoc> DosDocs { get; set; } = new();

    /// <summary>
    /// Each read wraps the current list in a fresh CollectionAdapter. An assignment copies the
    /// items into a new list, throws InvalidCastException for any item that is not a DosDoc, and
    /// stores null when given null. The other four lists follow the same pattern.
    /// </summary>
    ICollection<IDosDoc> IDossier.DosDocs { get => new CollectionAdapter<DosDoc, IDosDoc>(DosDocs); set => DosDocs = value?.Cast<DosDoc>().ToList(); }

    [InverseProperty("Dossier")]
    public List<DosRubric> DosRubrics { get; set; } = new();

    ICollection<IDosRubric> IDossier.DosRubrics { get => new CollectionAdapter<DosRubric, IDosRubric>(DosRubrics); set => DosRubrics = value?.Cast<DosRubric>().ToList(); }

    [Display(Name = "Dossier_FreeNum_name", ResourceType = typeof(Resources))]
    public string FreeNum { get; set; }

    [Display(Name = "Dossier_InsWho_name", ResourceType = typeof(Resources))]
    public long? InsWho { get; set; }

    [Display(Name = "Dossier_UpdWho_name", ResourceType = typeof(Resources))]
    public long? UpdWho { get; set; }

    [Display(Name = "Dossier_InsDate_name", ResourceType = typeof(Resources))]
    public DateTime? InsDate { get; set; }

    [Display(Name = "Dossier_UpdDate_name", ResourceType = typeof(Resources))]
    public DateTime? UpdDate { get; set; }

    [Display(Name = "Dossier_DueOwner_name", ResourceType = typeof(Resources))]
    public string DueOwner { get; set; }

    [Display(Name = "Dossier_OrderNum_name", ResourceType = typeof(Resources))]
    public long? OrderNum { get; set; }

    /// <summary>
    /// DossierDate is the only non-nullable date here, so an unset value is DateTime.MinValue
    /// rather than null.
    /// </summary>
    [Display(Name = "Dossier_DossierDate_name", ResourceType = typeof(Resources))]
    public DateTime DossierDate { get; set; }

    [Display(Name = "Dossier_FreeNumSearch_name", ResourceType = typeof(Resources))]
    public string FreeNumSearch { get; set; }

    [Display(Name = "Dossier_Title_name", ResourceType = typeof(Resources))]
    public string Title { get; set; }

    [Display(Name = "Dossier_Note_name", ResourceType = typeof(Resources))]
    public string Note { get; set; }

    [Display(Name = "Dossier_IsnDosStatus_name", ResourceType = typeof(Resources))]
    public long? IsnDosStatus { get; set; }

    /// <summary>
    /// The status links through IsnDosStatus. The explicit setter below casts, so only a concrete
    /// DosStatusCl or null can be assigned.
    /// </summary>
    [ForeignKey(nameof(IsnDosStatus))]
    public DosStatusCl DosStatusCl { get; set; }

    IDosStatusCl IDossier.DosStatusCl { get => DosStatusCl; set => DosStatusCl = (DosStatusCl)value; }

    [InverseProperty("Dossier")]
    public List<DosAcl> DosAcls { get; set; } = new();

    ICollection<IDosAcl> IDossier.DosAcls { get => new CollectionAdapter<DosAcl, IDosAcl>(DosAcls); set => DosAcls = value?.Cast<DosAcl>().ToList(); }

    [InverseProperty("Dossier")]
    public List<DosPrj> DosPrjs { get; set; } = new();

    ICollection<IDosPrj> IDossier.DosPrjs { get => new CollectionAdapter<DosPrj, IDosPrj>(DosPrjs); set => DosPrjs = value?.Cast<DosPrj>().ToList(); }

    [InverseProperty("Dossier")]
    public List<DosJournal> DosJournals { get; set; } = new();

    ICollection<IDosJournal> IDossier.DosJournals { get => new CollectionAdapter<DosJournal, IDosJournal>(DosJournals); set => DosJournals = value?.Cast<DosJournal>().ToList(); }
}
