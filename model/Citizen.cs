using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ICitizen : IKeyedEntity
{
    long? IsnCitizen { get; set; }

    IArCitizenValue ArCitizenValue { get; set; }

    ICollection<ICitizenEmail> CitizenEmails { get; set; }

    string CitizenSurname { get; set; }

    long? Deleted { get; set; }

    string EMail { get; set; }

    long? Weight { get; set; }

    PassportType? MailFormat { get; set; }

    long? Protected { get; set; }

    long? InsWho { get; set; }

    long? UpdWho { get; set; }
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

    public string CitizenSurname { get; set; }

    public long? Deleted { get; set; }

    public string EMail { get; set; }

    public long? Weight { get; set; }

    public PassportType? MailFormat { get; set; }

    public long? Protected { get; set; }

    public long? InsWho { get; set; }

    public long? UpdWho { get; set; }
}
