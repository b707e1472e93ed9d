using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDosRubric : IKeyedEntity
{
    long? IsnDossier { get; set; }

    long? IsnDosRubric { get; set; }

    long? Ordernum { get; set; }

    IDossier Dossier { get; set; }
}

internal class DosRubric : KeyedEntity, IDosRubric
{
    public long? IsnDossier { get; set; }

    [Key]
    public long? IsnDosRubric { get; set; }

    public long? Ordernum { get; set; }

    [ForeignKey(nameof(IsnDossier))]
    public Dossier Dossier { get; set; }

    IDossier IDosRubric.Dossier { get => Dossier; set => Dossier = (Dossier)value; }
}
