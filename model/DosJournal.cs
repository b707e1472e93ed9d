using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDosJournal : IKeyedEntity
{
    long? IsnDossier { get; set; }

    long? IsnDosJournal { get; set; }

    long? IsnDosStatus { get; set; }
}

internal class DosJournal : KeyedEntity, IDosJournal
{
    public long? IsnDossier { get; set; }

    [Key]
    public long? IsnDosJournal { get; set; }

    public long? IsnDosStatus { get; set; }
}
