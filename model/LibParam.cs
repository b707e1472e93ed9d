/*
 * Maps one named string parameter of a library, keyed by IsnLibrary and ParamName together, with
 * LibLibrary as the navigation back to its owner.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ILibParam : IKeyedEntity
{
    long? IsnLibrary { get; set; }

    string ParamName { get; set; }

    string ParamValue { get; set; }

    ILibLibrary LibLibrary { get; set; }
}

/// <summary>
/// The composite key allows each name once per library: library 3 may have ParamName A and B, but a
/// second A for library 3 clashes with the key.
/// </summary>
[Display(Name = "LibParam_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(IsnLibrary), nameof(ParamName))]
internal class LibParam : KeyedEntity, ILibParam
{
    [Display(Name = "LibParam_IsnLibrary_name", ResourceType = typeof(Resources))]
    public long? IsnLibrary { get; set; }

    [Display(Name = "LibParam_ParamName_name", ResourceType = typeof(Resources))]
    public string ParamName { get; set; }

    [Display(Name = "LibParam_ParamValue_name", ResourceType = typeof(Resources))]
    public string ParamValue { get; set; }

    /// <summary>
    /// Joined to LibLibrary through IsnLibrary; this is the navigation that LibLibrary.LibParams
    /// names in its InverseProperty.
    /// </summary>
    [ForeignKey(nameof(IsnLibrary))]
    public LibLibrary LibLibrary { get; set; }

    /// <summary>
    /// The setter casts to LibLibrary, so other ILibLibrary implementations throw
    /// InvalidCastException.
    /// </summary>
    ILibLibrary ILibParam.LibLibrary { get => LibLibrary; set => LibLibrary = (LibLibrary)value; }
}
