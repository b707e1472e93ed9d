using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDossier : IKeyedEntity
{
    long? IsnDossier { get; set; }

    string FreeNum { get; set; }
}

internal class Dossier : KeyedEntity, IDossier
{
    [Key]
    public long? IsnDossier { get; set; }

    public string FreeNum { get; set; }
}
