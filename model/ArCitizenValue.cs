using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IArCitizenValue : IKeyedEntity
{
    long? IsnCitizen { get; set; }

    ICitizen Citizen { get; set; }
}

[Display(Name = "ArCitizenValue_name", ResourceType = typeof(Resources))]
internal class ArCitizenValue : KeyedEntity, IArCitizenValue
{
    [Display(Name = "ArCitizenValue_IsnCitizen_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnCitizen { get; set; }

    [ForeignKey(nameof(IsnCitizen))]
    public Citizen Citizen { get; set; }

    ICitizen IArCitizenValue.Citizen { get => Citizen; set => Citizen = (Citizen)value; }
}
