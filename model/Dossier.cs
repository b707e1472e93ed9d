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
}

[Display(Name = "Dossier_name", ResourceType = typeof(Resources))]
internal class Dossier : KeyedEntity, IDossier
{
    [Display(Name = "Dossier_IsnDossier_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnDossier { get; set; }

    [InverseProperty("Dossier")]
    public List<DosDoc> DosDocs { get; set; } = new();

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
}
