using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDosPrj : IKeyedEntity
{
    long? IsnDossier { get; set; }

    long? IsnPrj { get; set; }

    IDossier Dossier { get; set; }
}

internal class DosPrj : KeyedEntity, IDosPrj
{
    public long? IsnDossier { get; set; }

    [Key]
    public long? IsnPrj { get; set; }

    [ForeignKey(nameof(IsnDossier))]
    public Dossier Dossier { get; set; }

    IDossier IDosPrj.Dossier { get => Dossier; set => Dossier = (Dossier)value; }
}
