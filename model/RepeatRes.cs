using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRepeatRes : IKeyedEntity
{
    long? IsnActiveResolution { get; set; }

    long? IsnRepeatRes { get; set; }

    ICollection<IResolution> Resolutions { get; set; }
}

internal class RepeatRes : KeyedEntity, IRepeatRes
{
    public long? IsnActiveResolution { get; set; }

    [Key]
    public long? IsnRepeatRes { get; set; }

    [InverseProperty("RepeatRes")]
    public List<Resolution> Resolutions { get; set; } = new();

    ICollection<IResolution> IRepeatRes.Resolutions { get => new CollectionAdapter<Resolution, IResolution>(Resolutions); set => Resolutions = value?.Cast<Resolution>().ToList(); }
}
