using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ICitizenEmail : IKeyedEntity
{
    long? IsnCitizenEmail { get; set; }

    long? IsnCitizen { get; set; }

    long? Ordernum { get; set; }
}

internal class CitizenEmail : KeyedEntity, ICitizenEmail
{
    [Key]
    public long? IsnCitizenEmail { get; set; }

    public long? IsnCitizen { get; set; }

    public long? Ordernum { get; set; }
}
