/*
 * Maps a LibLibrary row keyed by IsnLibrary with a Name, a Description and its LibParam rows. EF
 * Core works with the concrete List<LibParam>, while ILibLibrary callers see the same data as an
 * ICollection<ILibParam> through an adapter.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ILibLibrary : IKeyedEntity
{
    long? IsnLibrary { get; set; }

    string Name { get; set; }

    ICollection<ILibParam> LibParams { get; set; }

    string Description { get; set; }
}

[Display(Name = "LibLibrary_name", ResourceType = typeof(Resources))]
internal class LibLibrary : KeyedEntity, ILibLibrary
{
    [Display(Name = "LibLibrary_IsnLibrary_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnLibrary { get; set; }

    [Display(Name = "LibLibrary_Name_name", ResourceType = typeof(Resources))]
    public string Name { get; set; }

    /// <summary>
    /// InverseProperty pairs this list with LibParam.LibLibrary, so both sides describe one
    /// relationship; the list starts empty rather than null.
    /// </summary>
    [InverseProperty("LibLibrary")]
    public List<LibParam> LibParams { get; set; } = new();

    /// <summary>
    /// The getter wraps LibParams in a new CollectionAdapter on each call. The setter copies the
    /// items into a new list, so later changes to the passed collection don't reach LibParams; null
    /// sets LibParams to null, and an item that isn't a LibParam throws InvalidCastException.
    /// </summary>
    ICollection<ILibParam> ILibLibrary.LibParams { get => new CollectionAdapter<LibParam, ILibParam>(LibParams); set => LibParams = value?.Cast<LibParam>().ToList(); }

    [Display(Name = "LibLibrary_Description_name", ResourceType = typeof(Resources))]
    public string Description { get; set; }
}
