using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDosAcl : IKeyedEntity
{
    long? IsnDossier { get; set; }

    long? IsnDosAcl { get; set; }

    string DueDep { get; set; }

    string Rights { get; set; }

    long? OwnerFlag { get; set; }
}

internal class DosAcl : KeyedEntity, IDosAcl
{
    public long? IsnDossier { get; set; }

    [Key]
    public long? IsnDosAcl { get; set; }

    public string DueDep { get; set; }

    public string Rights { get; set; }

    public long? OwnerFlag { get; set; }
}
