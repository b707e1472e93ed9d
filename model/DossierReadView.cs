using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDossierReadView : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? IsnDossier { get; set; }
}

[PrimaryKey(nameof(IsnLclassif), nameof(IsnDossier))]
internal class DossierReadView : KeyedEntity, IDossierReadView
{
    public long? IsnLclassif { get; set; }

    public long? IsnDossier { get; set; }
}
