using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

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
}
