using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDosRubric : IKeyedEntity
{
    long? IsnDossier { get; set; }

    long? IsnDosRubric { get; set; }

    long? Ordernum { get; set; }
}

internal class DosRubric : KeyedEntity, IDosRubric
{
    public long? IsnDossier { get; set; }

    [Key]
    public long? IsnDosRubric { get; set; }

    public long? Ordernum { get; set; }
}
