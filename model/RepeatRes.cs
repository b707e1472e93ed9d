/*
 * Maps a RepeatRes record that groups Resolution rows. Each Resolution whose RepeatRes navigation,
 * keyed by its IsnRepeatRes, points here is gathered into Resolutions. IntervalType is a nullable
 * enum, so an unset value stays null rather than taking the enum's zero member.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRepeatRes : IKeyedEntity
{
    long? IsnActiveResolution { get; set; }

    long? IsnRepeatRes { get; set; }

    ICollection<IResolution> Resolutions { get; set; }

    RepeatResIntervalType? IntervalType { get; set; }
}

[Display(Name = "RepeatRes_name", ResourceType = typeof(Resources))]
internal class RepeatRes : KeyedEntity, IRepeatRes
{
    [Display(Name = "RepeatRes_IsnActiveResolution_name", ResourceType = typeof(Resources))]
    public long? IsnActiveResolution { get; set; }

    [Display(Name = "RepeatRes_IsnRepeatRes_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnRepeatRes { get; set; }

    [InverseProperty("RepeatRes")]
    public List<Resolution> Resolutions { get; set; } = new();

    /// <summary>
    /// Reads wrap the list in a new adapter. Writes copy the items into a new list and throw
    /// InvalidCastException for any item that is not a Resolution.
    /// </summary>
    ICollection<IResolution> IRepeatRes.Resolutions { get => new CollectionAdapter<Resolution, IResolution>(Resolutions); set => Resolutions = value?.Cast<Resolution>().ToList(); }

    [Display(Name = "RepeatRes_IntervalType_name", ResourceType = typeof(Resources))]
    public RepeatResIntervalType? IntervalType { get; set; }
}
