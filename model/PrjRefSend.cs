/*
 * Describes one addressee of a project record. It is keyed by IsnPrjRefSend and attached to the
 * project through IsnRefDoc, which pairs with PrjRc.PrjRefSends. The recipient can be a department
 * (string key DueDep), a contact, an organization or a citizen, each a nullable key with its own
 * navigation. Nothing here requires exactly one of them to be set. SendPerson, Consists, Note and
 * EAddress are free text. IsnDelivery and IsnAddress are plain keys with no navigation.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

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

[Display(Name = "PrjRefSend_name", ResourceType = typeof(Resources))]
internal class PrjRefSend : KeyedEntity, IPrjRefSend
{
    [Display(Name = "PrjRefSend_IsnRefDoc_name", ResourceType = typeof(Resources))]
    public long? IsnRefDoc { get; set; }

    [Display(Name = "PrjRefSend_IsnPrjRefSend_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnPrjRefSend { get; set; }

    [Display(Name = "PrjRefSend_Ordernum_name", ResourceType = typeof(Resources))]
    public long? Ordernum { get; set; }

    /// <summary>
    /// Bound to IsnRefDoc. The InverseProperty on PrjRc.PrjRefSends makes this navigation and that
    /// list one relationship.
    /// </summary>
    [ForeignKey(nameof(IsnRefDoc))]
    public PrjRc PrjRc { get; set; }

    IPrjRc IPrjRefSend.PrjRc { get => PrjRc; set => PrjRc = (PrjRc)value; }

    [Display(Name = "PrjRefSend_DueDep_name", ResourceType = typeof(Resources))]
    public string DueDep { get; set; }

    /// <summary>
    /// The department link uses the string column DueDep as its key, so the matching Department key
    /// must be a string as well.
    /// </summary>
    [ForeignKey(nameof(DueDep))]
    public Department Department { get; set; }

    IDepartment IPrjRefSend.Department { get => Department; set => Department = (Department)value; }

    [Display(Name = "PrjRefSend_IsnContact_name", ResourceType = typeof(Resources))]
    public long? IsnContact { get; set; }

    /// <summary>
    /// Contact, OrganizCl and Citizen each load from their own Isn* column. Their interface setters
    /// below cast to the concrete type and throw for other implementations.
    /// </summary>
    [ForeignKey(nameof(IsnContact))]
    public Contact Contact { get; set; }

    IContact IPrjRefSend.Contact { get => Contact; set => Contact = (Contact)value; }

    [Display(Name = "PrjRefSend_IsnOrganiz_name", ResourceType = typeof(Resources))]
    public long? IsnOrganiz { get; set; }

    [ForeignKey(nameof(IsnOrganiz))]
    public OrganizCl OrganizCl { get; set; }

    IOrganizCl IPrjRefSend.OrganizCl { get => OrganizCl; set => OrganizCl = (OrganizCl)value; }

    [Display(Name = "PrjRefSend_IsnCitizen_name", ResourceType = typeof(Resources))]
    public long? IsnCitizen { get; set; }

    [ForeignKey(nameof(IsnCitizen))]
    public Citizen Citizen { get; set; }

    ICitizen IPrjRefSend.Citizen { get => Citizen; set => Citizen = (Citizen)value; }

    [Display(Name = "PrjRefSend_SendPerson_name", ResourceType = typeof(Resources))]
    public string SendPerson { get; set; }

    [Display(Name = "PrjRefSend_Consists_name", ResourceType = typeof(Resources))]
    public string Consists { get; set; }

    [Display(Name = "PrjRefSend_IsnDelivery_name", ResourceType = typeof(Resources))]
    public long? IsnDelivery { get; set; }

    /// <summary>
    /// Nullable enum; null leaves the sending method unset.
    /// </summary>
    [Display(Name = "PrjRefSend_SendingType_name", ResourceType = typeof(Resources))]
    public SendingType? SendingType { get; set; }

    [Display(Name = "PrjRefSend_Note_name", ResourceType = typeof(Resources))]
    public string Note { get; set; }

    [Display(Name = "PrjRefSend_EAddress_name", ResourceType = typeof(Resources))]
    public string EAddress { get; set; }

    [Display(Name = "PrjRefSend_IsnAddress_name", ResourceType = typeof(Resources))]
    public long? IsnAddress { get; set; }
}
