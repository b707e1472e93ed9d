using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDosJournal : IKeyedEntity
{
    long? IsnDossier { get; set; }
}

internal class DosJournal : KeyedEntity, IDosJournal
{
    public long? IsnDossier { get; set; }
}
