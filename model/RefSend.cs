using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefSend : IKeyedEntity
{
    long? IsnRefDoc { get; set; }

    long? IsnRefSend { get; set; }

    long? Ordernum { get; set; }

    long? IsnReestr { get; set; }

    IDocRc DocRc { get; set; }

    string DueDep { get; set; }

    IDepartment Department { get; set; }

    long? IsnContact { get; set; }

    IContact Contact { get; set; }

    long? IsnCitizen { get; set; }

    ICitizen Citizen { get; set; }

    long? KindDoc { get; set; }

    string SendPerson { get; set; }

    string Consists { get; set; }

    long? FlagOriginal { get; set; }

    long? IsnDelivery { get; set; }

    SendingType? SendingType { get; set; }

    string Note { get; set; }

    string EAddress { get; set; }

    long? IsnAddress { get; set; }

    DateTime? SendDate { get; set; }
}

internal class RefSend : KeyedEntity, IRefSend
{
    public long? IsnRefDoc { get; set; }

    [Key]
    public long? IsnRefSend { get; set; }

    public long? Ordernum { get; set; }

    public long? IsnReestr { get; set; }

    [ForeignKey(nameof(IsnRefDoc))]
    public DocRc DocRc { get; set; }

    IDocRc IRefSend.DocRc { get => DocRc; set => DocRc = (DocRc)value; }

    public string DueDep { get; set; }

    [ForeignKey(nameof(DueDep))]
    public Department Department { get; set; }

    IDepartment IRefSend.Department { get => Department; set => Department = (Department)value; }

    public long? IsnContact { get; set; }

    [ForeignKey(nameof(IsnContact))]
    public Contact Contact { get; set; }

    IContact IRefSend.Contact { get => Contact; set => Contact = (Contact)value; }

    public long? IsnCitizen { get; set; }

    [ForeignKey(nameof(IsnCitizen))]
    public Citizen Citizen { get; set; }

    ICitizen IRefSend.Citizen { get => Citizen; set => Citizen = (Citizen)value; }

    public long? KindDoc { get; set; }

    public string SendPerson { get; set; }

    public string Consists { get; set; }

    public long? FlagOriginal { get; set; }

    public long? IsnDelivery { get; set; }

    public SendingType? SendingType { get; set; }

    public string Note { get; set; }

    public string EAddress { get; set; }

    public long? IsnAddress { get; set; }

    public DateTime? SendDate { get; set; }
}
