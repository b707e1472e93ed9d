/*
 * Maps a ResolutionCard row that carries only the id of its resolution in IsnResolution, with no
 * navigation back. Resolution keeps a list of these rows in ResolutionCards.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IResolutionCard : IKeyedEntity
{
    long? IsnResolution { get; set; }
}

[Display(Name = "ResolutionCard_name", ResourceType = typeof(Resources))]
internal class ResolutionCard : KeyedEntity, IResolutionCard
{
    [Display(Name = "ResolutionCard_IsnResolution_name", ResourceType = typeof(Resources))]
    public long? IsnResolution { get; set; }
}
