using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDossier : IKeyedEntity
{
    long? IsnDossier { get; set; }

    ICollection<IDosDoc> DosDocs { get; set; }

    ICollection<IDosRubric> DosRubrics { get; set; }
}

internal class Dossier : KeyedEntity, IDossier
{
    [Key]
    public long? IsnDossier { get; set; }

    [InverseProperty("Dossier")]
    public List<DosDoc> DosDocs { get; set; } = new();

    ICollection<IDosDoc> IDossier.DosDocs { get => new CollectionAdapter<DosDoc, IDosDoc>(DosDocs); set => DosDocs = value?.Cast<DosDoc>().ToList(); }

    [InverseProperty("Dossier")]
    public List<DosRubric> DosRubrics { get; set; } = new();

    ICollection<IDosRubric> IDossier.DosRubrics { get => new CollectionAdapter<DosRubric, IDosRubric>(DosRubrics); set => DosRubrics = value?.Cast<DosRubric>().ToList(); }
}
