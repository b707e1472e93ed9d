/*
 * Maps a pair of ids, IsnLclassif and IsnDossier, with no navigation to either side.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDossierReadView : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? IsnDossier { get; set; }
}

/// <summary>
/// PrimaryKey makes the pair the identity, so each IsnDossier appears at most once per IsnLclassif.
/// </summary>
[Display(Name = "DossierReadView_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(IsnLclassif), nameof(IsnDossier))]
internal class DossierReadView : KeyedEntity, IDossierReadView
{
    [Display(Name = "DossierReadView_IsnLclassif_name", ResourceType = typeof(Resources))]
    public long? IsnLclassif { get; set; }

    [Display(Name = "DossierReadView_IsnDossier_name", ResourceType = typeof(Resources))]
    public long? IsnDossier { get; set; }
}
