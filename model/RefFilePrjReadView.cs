/*
 * Maps an IsnLclassif and IsnRefFile pair as a composite-keyed entity, with no further columns or
 * navigations.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefFilePrjReadView : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? IsnRefFile { get; set; }
}

/// <summary>
/// The pair (IsnLclassif, IsnRefFile) identifies a row. Both parts need values before EF Core will
/// track it.
/// </summary>
[Display(Name = "RefFilePrjReadView_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(IsnLclassif), nameof(IsnRefFile))]
internal class RefFilePrjReadView : KeyedEntity, IRefFilePrjReadView
{
    [Display(Name = "RefFilePrjReadView_IsnLclassif_name", ResourceType = typeof(Resources))]
    public long? IsnLclassif { get; set; }

    [Display(Name = "RefFilePrjReadView_IsnRefFile_name", ResourceType = typeof(Resources))]
    public long? IsnRefFile { get; set; }
}
