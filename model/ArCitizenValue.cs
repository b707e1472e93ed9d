using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IArCitizenValue : IKeyedEntity
{
    long? IsnCitizen { get; set; }

    ICitizen Citizen { get; set; }
}

internal class ArCitizenValue : KeyedEntity, IArCitizenValue
{
    [Key]
    public long? IsnCitizen { get; set; }

    [ForeignKey(nameof(IsnCitizen))]
    public Citizen Citizen { get; set; }

    ICitizen IArCitizenValue.Citizen { get => Citizen; set => Citizen = (Citizen)value; }
}
