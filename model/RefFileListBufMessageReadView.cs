/*
 * Maps a two-column pairing of IsnLclassif and IsnRefFile. Together the two columns form the
 * composite primary key, and there is no other data or navigation property.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefFileListBufMessageReadView : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? IsnRefFile { get; set; }
}

/// <summary>
/// Although both key parts are nullable, EF Core needs both set before it can track an instance. A
/// duplicate pair cannot be tracked twice in one context.
/// </summary>
[Display(Name = "RefFileListBufMessageReadView_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(IsnLclassif), nameof(IsnRefFile))]
internal class RefFileListBufMessageReadView : KeyedEntity, IRefFileListBufMessageReadView
{
    [Display(Name = "RefFileListBufMessageReadView_IsnLclassif_name", ResourceType = typeof(Resources))]
    public long? IsnLclassif { get; set; }

    [Display(Name = "RefFileListBufMessageReadView_IsnRefFile_name", ResourceType = typeof(Resources))]
    public long? IsnRefFile { get; set; }
}
