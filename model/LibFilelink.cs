/*
 * Maps a LibFilelink row keyed by a string Id that holds a Path and an optional IsnRefFile value,
 * with no navigation property to other entities.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ILibFilelink : IKeyedEntity
{
    string Id { get; set; }

    string Path { get; set; }

    long? IsnRefFile { get; set; }
}

[Display(Name = "LibFilelink_name", ResourceType = typeof(Resources))]
internal class LibFilelink : KeyedEntity, ILibFilelink
{
    /// <summary>
    /// EF Core does not set up value generation for string keys by convention, so Id is whatever
    /// value the row is given.
    /// </summary>
    [Display(Name = "LibFilelink_Id_name", ResourceType = typeof(Resources))]
    [Key]
    public string Id { get; set; }

    [Display(Name = "LibFilelink_Path_name", ResourceType = typeof(Resources))]
    public string Path { get; set; }

    [Display(Name = "LibFilelink_IsnRefFile_name", ResourceType = typeof(Resources))]
    public long? IsnRefFile { get; set; }
}
