using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDosRubric : IKeyedEntity
{
    long? IsnDossier { get; set; }
}

internal class DosRubric : KeyedEntity, IDosRubric
{
    public long? IsnDossier { get; set; }
}
