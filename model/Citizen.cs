using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ICitizen : IKeyedEntity
{
    long? IsnCitizen { get; set; }

    IArCitizenValue ArCitizenValue { get; set; }

    ICollection<ICitizenEmail> CitizenEmails { get; set; }
}

internal class Citizen : KeyedEntity, ICitizen
{
    [Key]
    public long? IsnCitizen { get; set; }

    public ArCitizenValue ArCitizenValue { get; set; }

    IArCitizenValue ICitizen.ArCitizenValue { get => ArCitizenValue; set => ArCitizenValue = (ArCitizenValue)value; }

    [InverseProperty("Citizen")]
    public List<CitizenEmail> CitizenEmails { get; set; } = new();

    ICollection<ICitizenEmail> ICitizen.CitizenEmails { get => new CollectionAdapter<CitizenEmail, ICitizenEmail>(CitizenEmails); set => CitizenEmails = value?.Cast<CitizenEmail>().ToList(); }
}
