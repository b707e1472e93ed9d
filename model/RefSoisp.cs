using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefSoisp : IKeyedEntity
{
    long? IsnRefSoisp { get; set; }

    long? IsnDocOut { get; set; }

    long? Ordernum { get; set; }
}

internal class RefSoisp : KeyedEntity, IRefSoisp
{
    [Key]
    public long? IsnRefSoisp { get; set; }

    public long? IsnDocOut { get; set; }

    public long? Ordernum { get; set; }
}
