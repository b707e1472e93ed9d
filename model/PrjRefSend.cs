using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjRefSend : IKeyedEntity
{
    long? IsnRefDoc { get; set; }

    long? IsnPrjRefSend { get; set; }

    long? Ordernum { get; set; }

    IPrjRc PrjRc { get; set; }

    string DueDep { get; set; }

    IDepartment Department { get; set; }

    long? IsnContact { get; set; }

    IContact Contact { get; set; }

    long? IsnOrganiz { get; set; }

    IOrganizCl OrganizCl { get; set; }

    long? IsnCitizen { get; set; }

    ICitizen Citizen { get; set; }

    string SendPerson { get; set; }

    string Consists { get; set; }

    long? IsnDelivery { get; set; }

    SendingType? SendingType { get; set; }

    string Note { get; set; }

    string EAddress { get; set; }

    long? IsnAddress { get; set; }
}

internal class PrjRefSend : KeyedEntity, IPrjRefSend
{
    public long? IsnRefDoc { get; set; }

    [Key]
    public long? IsnPrjRefSend { get; set; }

    public long? Ordernum { get; set; }

    [ForeignKey(nameof(IsnRefDoc))]
    public PrjRc PrjRc { get; set; }

    IPrjRc IPrjRefSend.PrjRc { get => PrjRc; set => PrjRc = (PrjRc)value; }

    public string DueDep { get; set; }

    [ForeignKey(nameof(DueDep))]
    public Department Department { get; set; }

    IDepartment IPrjRefSend.Department { get => Department; set => Department = (Department)value; }

    public long? IsnContact { get; set; }

    [ForeignKey(nameof(IsnContact))]
    public Contact Contact { get; set; }

    IContact IPrjRefSend.Contact { get => Contact; set => Contact = (Contact)value; }

    public long? IsnOrganiz { get; set; }

    [ForeignKey(nameof(IsnOrganiz))]
    public OrganizCl OrganizCl { get; set; }

    IOrganizCl IPrjRefSend.OrganizCl { get => OrganizCl; set => OrganizCl = (OrganizCl)value; }

    public long? IsnCitizen { get; set; }

    [ForeignKey(nameof(IsnCitizen))]
    public Citizen Citizen { get; set; }

    ICitizen IPrjRefSend.Citizen { get => Citizen; set => Citizen = (Citizen)value; }

    public string SendPerson { get; set; }

    public string Consists { get; set; }

    public long? IsnDelivery { get; set; }

    public SendingType? SendingType { get; set; }

    public string Note { get; set; }

    public string EAddress { get; set; }

    public long? IsnAddress { get; set; }
}
