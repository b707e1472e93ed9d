using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Blob;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IProtInfo : IKeyedEntity
{
    long? IsnProtInfo { get; set; }

    long? IsnChannel { get; set; }

    string FakeInfo { get; set; }

    Handle Info { get; set; }
}

internal class ProtInfo : KeyedEntity, IProtInfo
{
    [Key]
    public long? IsnProtInfo { get; set; }

    public long? IsnChannel { get; set; }

    public string FakeInfo { get; set; }

    public Handle Info { get; set; }
}
