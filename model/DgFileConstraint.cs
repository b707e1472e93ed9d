/*
 * Maps a constraint row holding MaxSize, Extensions and OneFile values, keyed jointly by
 * IsnDocgroup and Category. No navigation is declared, so IsnDocgroup here is a plain number
 * rather than a loaded DocgroupCl.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDgFileConstraint : IKeyedEntity
{
    long? IsnDocgroup { get; set; }

    string Category { get; set; }

    long? MaxSize { get; set; }

    string Extensions { get; set; }

    long? OneFile { get; set; }
}

/// <summary>
/// Composite key: each IsnDocgroup has at most one row per Category string, and a second row with
/// the same pair conflicts with the first.
/// </summary>
[Display(Name = "DgFileConstraint_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(IsnDocgroup), nameof(Category))]
internal class DgFileConstraint : KeyedEntity, IDgFileConstraint
{
    [Display(Name = "DgFileConstraint_IsnDocgroup_name", ResourceType = typeof(Resources))]
    public long? IsnDocgroup { get; set; }

    [Display(Name = "DgFileConstraint_Category_name", ResourceType = typeof(Resources))]
    public string Category { get; set; }

    [Display(Name = "DgFileConstraint_MaxSize_name", ResourceType = typeof(Resources))]
    public long? MaxSize { get; set; }

    [Display(Name = "DgFileConstraint_Extensions_name", ResourceType = typeof(Resources))]
    public string Extensions { get; set; }

    [Display(Name = "DgFileConstraint_OneFile_name", ResourceType = typeof(Resources))]
    public long? OneFile { get; set; }
}
