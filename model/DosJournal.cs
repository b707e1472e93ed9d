/*
 * Maps a journal entry keyed by IsnDosJournal against one dossier. It records a status through
 * IsnDosStatus and DosStatusCl, the DueController, DueDep and DueOrganiz strings, control and send
 * dates, a note, a Deleted value and insert and update audit values. Dossier.DosJournals collects
 * these entries through the Dossier navigation here, and IDosJournal forwards its Dossier and
 * DosStatusCl members to the concrete navigations.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDosJournal : IKeyedEntity
{
    long? IsnDossier { get; set; }

    long? IsnDosJournal { get; set; }

    long? IsnDosStatus { get; set; }

    long? InsWho { get; set; }

    long? UpdWho { get; set; }

    DateTime? InsDate { get; set; }

    DateTime? UpdDate { get; set; }

    IDossier Dossier { get; set; }

    long? Deleted { get; set; }

    IDosStatusCl DosStatusCl { get; set; }

    string DueController { get; set; }

    string DueDep { get; set; }

    string DueOrganiz { get; set; }

    DateTime? ControlDate { get; set; }

    string Note { get; set; }

    DateTime? SendDate { get; set; }
}

[Display(Name = "DosJournal_name", ResourceType = typeof(Resources))]
internal class DosJournal : KeyedEntity, IDosJournal
{
    [Display(Name = "DosJournal_IsnDossier_name", ResourceType = typeof(Resources))]
    public long? IsnDossier { get; set; }

    [Display(Name = "DosJournal_IsnDosJournal_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnDosJournal { get; set; }

    [Display(Name = "DosJournal_IsnDosStatus_name", ResourceType = typeof(Resources))]
    public long? IsnDosStatus { get; set; }

    [Display(Name = "DosJournal_InsWho_name", ResourceType = typeof(Resources))]
    public long? InsWho { get; set; }

    [Display(Name = "DosJournal_UpdWho_name", ResourceType = typeof(Resources))]
    public long? UpdWho { get; set; }

    [Display(Name = "DosJournal_InsDate_name", ResourceType = typeof(Resources))]
    public DateTime? InsDate { get; set; }

    [Display(Name = "DosJournal_UpdDate_name", ResourceType = typeof(Resources))]
    public DateTime? UpdDate { get; set; }

    /// <summary>
    /// ForeignKey binds this navigation to IsnDossier. It is also the target of
    /// InverseProperty("Dossier") on Dossier.DosJournals, so renaming it breaks that pairing.
    /// </summary>
    [ForeignKey(nameof(IsnDossier))]
    public Dossier Dossier { get; set; }

    /// <summary>
    /// The cast means any IDossier that is not the concrete Dossier throws InvalidCastException,
    /// while null passes through.
    /// </summary>
    IDossier IDosJournal.Dossier { get => Dossier; set => Dossier = (Dossier)value; }

    [Display(Name = "DosJournal_Deleted_name", ResourceType = typeof(Resources))]
    public long? Deleted { get; set; }

    /// <summary>
    /// The entry's status is reached through IsnDosStatus. Dossier uses the same
    /// IsnDosStatus-to-DosStatusCl link for its own status, so both point into the same DosStatusCl
    /// entries.
    /// </summary>
    [ForeignKey(nameof(IsnDosStatus))]
    public DosStatusCl DosStatusCl { get; set; }

    /// <summary>
    /// Same cast rule: only a concrete DosStatusCl or null can be assigned.
    /// </summary>
    IDosStatusCl IDosJournal.DosStatusCl { get => DosStatusCl; set => DosStatusCl = (DosStatusCl)value; }

    [Display(Name = "DosJournal_DueController_name", ResourceType = typeof(Resources))]
    public string DueController { get; set; }

    [Display(Name = "DosJournal_DueDep_name", ResourceType = typeof(Resources))]
    public string DueDep { get; set; }

    [Display(Name = "DosJournal_DueOrganiz_name", ResourceType = typeof(Resources))]
    public string DueOrganiz { get; set; }

    [Display(Name = "DosJournal_ControlDate_name", ResourceType = typeof(Resources))]
    public DateTime? ControlDate { get; set; }

    [Display(Name = "DosJournal_Note_name", ResourceType = typeof(Resources))]
    public string Note { get; set; }

    [Display(Name = "DosJournal_SendDate_name", ResourceType = typeof(Resources))]
    public DateTime? SendDate { get; set; }
}
