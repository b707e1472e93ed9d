using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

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

    ISevAssociation SevAssociation { get; set; }

    ICollection<ICbPrintInfo> CbPrintInfos { get; set; }

    ICollection<IClassifItemTag> ClassifItemTags { get; set; }

    ICollection<IAddress> Addresses { get; set; }
}

[Display(Name = "Citizen_name", ResourceType = typeof(Resources))]
internal class Citizen : KeyedEntity, ICitizen
{
    [Display(Name = "Citizen_IsnCitizen_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnCitizen { get; set; }

    public ArCitizenValue ArCitizenValue { get; set; }

    IArCitizenValue ICitizen.ArCitizenValue { get => ArCitizenValue; set => ArCitizenValue = (ArCitizenValue)value; }

    [InverseProperty("Citizen")]
    public List<CitizenEmail> CitizenEmails { get; set; } = new();

    ICollection<ICitizenEmail> ICitizen.CitizenEmails { get => new CollectionAdapter<CitizenEmail, ICitizenEmail>(CitizenEmails); set => CitizenEmails = value?.Cast<CitizenEmail>().ToList(); }

    [Display(Name = "Citizen_CitizenSurname_name", ResourceType = typeof(Resources))]
    public string CitizenSurname { get; set; }

    [Display(Name = "Citizen_Deleted_name", ResourceType = typeof(Resources))]
    public long? Deleted { get; set; }

    [Display(Name = "Citizen_EMail_name", ResourceType = typeof(Resources))]
    public string EMail { get; set; }

    [Display(Name = "Citizen_Weight_name", ResourceType = typeof(Resources))]
    public long? Weight { get; set; }

    [Display(Name = "Citizen_MailFormat_name", ResourceType = typeof(Resources))]
    public PassportType? MailFormat { get; set; }

    [Display(Name = "Citizen_Protected_name", ResourceType = typeof(Resources))]
    public long? Protected { get; set; }

    [Display(Name = "Citizen_InsWho_name", ResourceType = typeof(Resources))]
    public long? InsWho { get; set; }

    [Display(Name = "Citizen_UpdWho_name", ResourceType = typeof(Resources))]
    public long? UpdWho { get; set; }

    [NotMapped]
    public ISevAssociation SevAssociation { get; set; }

    [NotMapped]
    public ICollection<ICbPrintInfo> CbPrintInfos { get; set; } = new List<ICbPrintInfo>();

    [NotMapped]
    public ICollection<IClassifItemTag> ClassifItemTags { get; set; } = new List<IClassifItemTag>();

    [NotMapped]
    public ICollection<IAddress> Addresses { get; set; } = new List<IAddress>();
}
