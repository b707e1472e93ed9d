using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IStatusReplyCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? Weight { get; set; }
}

internal class StatusReplyCl : KeyedEntity, IStatusReplyCl
{
    public long? IsnLclassif { get; set; }

    public long? Weight { get; set; }
}
