using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IResolution : IKeyedEntity
{
    long IsnResolution { get; set; }

    ResolutionKind KindResolution { get; set; }

    DateTime? SendDate { get; set; }

    long? IsnRefDoc { get; set; }
}

internal class Resolution : KeyedEntity, IResolution
{
    [Key]
    public long IsnResolution { get; set; }

    public ResolutionKind KindResolution { get; set; }

    public DateTime? SendDate { get; set; }

    public long? IsnRefDoc { get; set; }
}
