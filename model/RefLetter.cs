using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefLetter : IKeyedEntity
{
    long? IsnRefLetter { get; set; }

    long? IsnDocInp { get; set; }

    long? Ordernum { get; set; }
}

internal class RefLetter : KeyedEntity, IRefLetter
{
    [Key]
    public long? IsnRefLetter { get; set; }

    public long? IsnDocInp { get; set; }

    public long? Ordernum { get; set; }
}
