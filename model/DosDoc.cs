using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDosDoc : IKeyedEntity
{
    long? IsnDossier { get; set; }

    long? IsnDosDoc { get; set; }

    long? Weight { get; set; }

    long? IsnDoc { get; set; }

    IDossier Dossier { get; set; }
}

internal class DosDoc : KeyedEntity, IDosDoc
{
    public long? IsnDossier { get; set; }

    [Key]
    public long? IsnDosDoc { get; set; }

    public long? Weight { get; set; }

    public long? IsnDoc { get; set; }

    [ForeignKey(nameof(IsnDossier))]
    public Dossier Dossier { get; set; }

    IDossier IDosDoc.Dossier { get => Dossier; set => Dossier = (Dossier)value; }
}
