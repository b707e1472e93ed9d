/*
 * Maps a ResolutionReadShortView record that pairs an IsnLclassif with an IsnResolution.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IResolutionReadShortView : IKeyedEntity
{
    long IsnLclassif { get; set; }

    long IsnResolution { get; set; }
}

[Display(Name = "ResolutionReadShortView_name", ResourceType = typeof(Resources))]
internal class ResolutionReadShortView : KeyedEntity, IResolutionReadShortView
{
    /// <summary>
    /// Both ids are non-nullable, so unset values read as 0. Neither carries the [Key] attribute
    /// that the other entities here use.
    /// </summary>
    [Display(Name = "ResolutionReadShortView_IsnLclassif_name", ResourceType = typeof(Resources))]
    public long IsnLclassif { get; set; }

    [Display(Name = "ResolutionReadShortView_IsnResolution_name", ResourceType = typeof(Resources))]
    public long IsnResolution { get; set; }
}
