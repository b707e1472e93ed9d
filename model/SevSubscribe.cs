using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISevSubscribe : IKeyedEntity
{
    long? KindDoc { get; set; }

    long? IsnDoc { get; set; }

    IKeyedEntity Owner { get; set; }

    long? IsnSubscribe { get; set; }
}

internal class SevSubscribe : KeyedEntity, ISevSubscribe
{
    public long? KindDoc { get; set; }

    public long? IsnDoc { get; set; }

    [NotMapped]
    public IKeyedEntity Owner { get; set; }

    public long? IsnSubscribe { get; set; }
}
