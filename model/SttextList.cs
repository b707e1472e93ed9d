using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISttextList : IKeyedEntity
{
    long? IsnSttextList { get; set; }

    long? IsnUser { get; set; }

    long? Weight { get; set; }
}

internal class SttextList : KeyedEntity, ISttextList
{
    [Key]
    public long? IsnSttextList { get; set; }

    public long? IsnUser { get; set; }

    public long? Weight { get; set; }
}
