/*
 * Maps an IsnLclassif and IsnRefFile pair as a composite-keyed entity, like the other RefFile list
 * views.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefFileReadView : IKeyedEntity
{
    long IsnLclassif { get; set; }

    long IsnRefFile { get; set; }
}

/// <summary>
/// Here both key parts are non-nullable. An unset instance therefore carries 0 in each rather than
/// null.
/// </summary>
[Display(Name = "RefFileReadView_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(IsnLclassif), nameof(IsnRefFile))]
internal class RefFileReadView : KeyedEntity, IRefFileReadView
{
    [Display(Name = "RefFileReadView_IsnLclassif_name", ResourceType = typeof(Resources))]
    public long IsnLclassif { get; set; }

    [Display(Name = "RefFileReadView_IsnRefFile_name", ResourceType = typeof(Resources))]
    public long IsnRefFile { get; set; }
}
