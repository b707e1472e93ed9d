using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDosDoc : IKeyedEntity
{
    long? IsnDossier { get; set; }
}

internal class DosDoc : KeyedEntity, IDosDoc
{
    public long? IsnDossier { get; set; }
}
