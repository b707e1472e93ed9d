/*
 * Maps a bare pairing of IsnLclassif with IsnRefFile. The two form the composite key, and the
 * entity holds nothing else.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefFileListResolutionReadView : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? IsnRefFile { get; set; }
}

/// <summary>
/// The key is the ordered pair (IsnLclassif, IsnRefFile). Both must be non-null for EF Core to
/// track the row, despite their nullable types.
/// </summary>
[Display(Name = "RefFileListResolutionReadView_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(IsnLclassif), nameof(IsnRefFile))]
internal class RefFileListResolutionReadView : KeyedEntity, IRefFileListResolutionReadView
{
    [Display(Name = "RefFileListResolutionReadView_IsnLclassif_name", ResourceType = typeof(Resources))]
    public long? IsnLclassif { get; set; }

    [Display(Name = "RefFileListResolutionReadView_IsnRefFile_name", ResourceType = typeof(Resources))]
    public long? IsnRefFile { get; set; }
}
