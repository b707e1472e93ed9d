/*
 * Maps a FormatCl row keyed by IsnLclassif, with Prioritet, FormatGname, FormatTname, Color,
 * Compr, Deleted, Note and Protected as stored columns. SevAssociation is the one property that
 * stays in memory. Callers use IFormatCl, while the internal class carries the key, NotMapped and
 * display-name attributes that EF Core and the UI resources read.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IFormatCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    ISevAssociation SevAssociation { get; set; }

    long? Prioritet { get; set; }

    string FormatGname { get; set; }

    string FormatTname { get; set; }

    long? Color { get; set; }

    long? Compr { get; set; }

    long? Deleted { get; set; }

    string Note { get; set; }

    long? Protected { get; set; }
}

[Display(Name = "FormatCl_name", ResourceType = typeof(Resources))]
internal class FormatCl : KeyedEntity, IFormatCl
{
    /// <summary>
    /// [Key] is what makes IsnLclassif the primary key, because its name does not match the Id
    /// pattern EF Core looks for.
    /// </summary>
    [Display(Name = "FormatCl_IsnLclassif_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnLclassif { get; set; }

    /// <summary>
    /// EF Core ignores this property, so queries on FormatCls return it unset, and a LINQ filter on
    /// it cannot be translated to SQL.
    /// </summary>
    [NotMapped]
    public ISevAssociation SevAssociation { get; set; }

    [Display(Name = "FormatCl_Prioritet_name", ResourceType = typeof(Resources))]
    public long? Prioritet { get; set; }

    [Display(Name = "FormatCl_FormatGname_name", ResourceType = typeof(Resources))]
    public string FormatGname { get; set; }

    [Display(Name = "FormatCl_FormatTname_name", ResourceType = typeof(Resources))]
    public string FormatTname { get; set; }

    [Display(Name = "FormatCl_Color_name", ResourceType = typeof(Resources))]
    public long? Color { get; set; }

    [Display(Name = "FormatCl_Compr_name", ResourceType = typeof(Resources))]
    public long? Compr { get; set; }

    [Display(Name = "FormatCl_Deleted_name", ResourceType = typeof(Resources))]
    public long? Deleted { get; set; }

    [Display(Name = "FormatCl_Note_name", ResourceType = typeof(Resources))]
    public string Note { get; set; }

    [Display(Name = "FormatCl_Protected_name", ResourceType = typeof(Resources))]
    public long? Protected { get; set; }
}
