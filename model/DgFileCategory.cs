/*
 * Maps a pairing of IsnFileCategory with IsnDocgroup, using both numbers together as the primary
 * key. IsnDocgroup also serves as the foreign key that loads DocgroupCl.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDgFileCategory : IKeyedEntity
{
    long? IsnFileCategory { get; set; }

    long? IsnDocgroup { get; set; }

    IDocgroupCl DocgroupCl { get; set; }
}

/// <summary>
/// Composite key: one IsnDocgroup value may appear in many rows, each with a different
/// IsnFileCategory, but each pair only once.
/// </summary>
[Display(Name = "DgFileCategory_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(IsnFileCategory), nameof(IsnDocgroup))]
internal class DgFileCategory : KeyedEntity, IDgFileCategory
{
    [Display(Name = "DgFileCategory_IsnFileCategory_name", ResourceType = typeof(Resources))]
    public long? IsnFileCategory { get; set; }

    [Display(Name = "DgFileCategory_IsnDocgroup_name", ResourceType = typeof(Resources))]
    public long? IsnDocgroup { get; set; }

    [ForeignKey(nameof(IsnDocgroup))]
    public DocgroupCl DocgroupCl { get; set; }

    /// <summary>
    /// Only a DocgroupCl can be assigned through the interface; any other implementation throws
    /// InvalidCastException.
    /// </summary>
    IDocgroupCl IDgFileCategory.DocgroupCl { get => DocgroupCl; set => DocgroupCl = (DocgroupCl)value; }
}
