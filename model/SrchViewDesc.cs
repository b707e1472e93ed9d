using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISrchViewDesc : IKeyedEntity
{
    long? IsnViewDesc { get; set; }

    long? IsnView { get; set; }

    long? Ordernum { get; set; }
}

internal class SrchViewDesc : KeyedEntity, ISrchViewDesc
{
    public long? IsnViewDesc { get; set; }

    public long? IsnView { get; set; }

    public long? Ordernum { get; set; }
}
