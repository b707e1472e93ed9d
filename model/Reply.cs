using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IReply : IKeyedEntity
{
    long? IsnResolution { get; set; }

    long? IsnReply { get; set; }
}

internal class Reply : KeyedEntity, IReply
{
    public long? IsnResolution { get; set; }

    [Key]
    public long? IsnReply { get; set; }
}
