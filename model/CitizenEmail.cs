using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ICitizenEmail : IKeyedEntity
{
    long? IsnCitizenEmail { get; set; }

    long? IsnCitizen { get; set; }

    long? Ordernum { get; set; }

    ICitizen Citizen { get; set; }
}

internal class CitizenEmail : KeyedEntity, ICitizenEmail
{
    [Key]
    public long? IsnCitizenEmail { get; set; }

    public long? IsnCitizen { get; set; }

    public long? Ordernum { get; set; }

    [ForeignKey(nameof(IsnCitizen))]
    public Citizen Citizen { get; set; }

    ICitizen ICitizenEmail.Citizen { get => Citizen; set => Citizen = (Citizen)value; }
}
