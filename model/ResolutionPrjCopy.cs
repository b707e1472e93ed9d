/*
 * Maps a ResolutionPrjCopy row that holds only the id of its resolution in IsnResolution.
 * Resolution keeps a list of these rows in ResolutionPrjCopies.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IResolutionPrjCopy : IKeyedEntity
{
    long? IsnResolution { get; set; }
}

[Display(Name = "ResolutionPrjCopy_name", ResourceType = typeof(Resources))]
internal class ResolutionPrjCopy : KeyedEntity, IResolutionPrjCopy
{
    [Display(Name = "ResolutionPrjCopy_IsnResolution_name", ResourceType = typeof(Resources))]
    public long? IsnResolution { get; set; }
}
