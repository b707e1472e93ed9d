/*
 * Maps one dispatch entry of a document: which DocRc it belongs to (IsnRefDoc), its recipient as a
 * Department, a Contact or a Citizen, and the sending details such as type, date, addresses, note
 * and answer value. Each navigation has its own foreign key column. All are exposed through
 * IRefSend via explicit members that cast to the concrete entity types.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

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

    string DueOrganiz { get; set; }

    string DueSendingDep { get; set; }

    long? Answer { get; set; }
}

[Display(Name = "RefSend_name", ResourceType = typeof(Resources))]
internal class RefSend : KeyedEntity, IRefSend
{
    [Display(Name = "RefSend_IsnRefDoc_name", ResourceType = typeof(Resources))]
    public long? IsnRefDoc { get; set; }

    /// <summary>
    /// IsnRefSend is the single primary key. IsnRefDoc and Ordernum give the entry's document and
    /// position, but they are not part of the key.
    /// </summary>
    [Display(Name = "RefSend_IsnRefSend_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnRefSend { get; set; }

    [Display(Name = "RefSend_Ordernum_name", ResourceType = typeof(Resources))]
    public long? Ordernum { get; set; }

    /// <summary>
    /// IsnReestr is a bare id with no navigation, so no relationship is mapped from it.
    /// </summary>
    [Display(Name = "RefSend_IsnReestr_name", ResourceType = typeof(Resources))]
    public long? IsnReestr { get; set; }

    [ForeignKey(nameof(IsnRefDoc))]
    public DocRc DocRc { get; set; }

    IDocRc IRefSend.DocRc { get => DocRc; set => DocRc = (DocRc)value; }

    [Display(Name = "RefSend_DueDep_name", ResourceType = typeof(Resources))]
    public string DueDep { get; set; }

    /// <summary>
    /// The foreign key here is the string DueDep. The principal key on Department must therefore be
    /// a string too, and a null DueDep leaves the row without a department.
    /// </summary>
    [ForeignKey(nameof(DueDep))]
    public Department Department { get; set; }

    IDepartment IRefSend.Department { get => Department; set => Department = (Department)value; }

    [Display(Name = "RefSend_IsnContact_name", ResourceType = typeof(Resources))]
    public long? IsnContact { get; set; }

    /// <summary>
    /// Department, Contact and Citizen each have independent nullable foreign keys. Nothing in this
    /// class limits a row to just one of them.
    /// </summary>
    [ForeignKey(nameof(IsnContact))]
    public Contact Contact { get; set; }

    IContact IRefSend.Contact { get => Contact; set => Contact = (Contact)value; }

    [Display(Name = "RefSend_IsnCitizen_name", ResourceType = typeof(Resources))]
    public long? IsnCitizen { get; set; }

    [ForeignKey(nameof(IsnCitizen))]
    public Citizen Citizen { get; set; }

    ICitizen IRefSend.Citizen { get => Citizen; set => Citizen = (Citizen)value; }

    [Display(Name = "RefSend_KindDoc_name", ResourceType = typeof(Resources))]
    public long? KindDoc { get; set; }

    [Display(Name = "RefSend_SendPerson_name", ResourceType = typeof(Resources))]
    public string SendPerson { get; set; }

    [Display(Name = "RefSend_Consists_name", ResourceType = typeof(Resources))]
    public string Consists { get; set; }

    [Display(Name = "RefSend_FlagOriginal_name", ResourceType = typeof(Resources))]
    public long? FlagOriginal { get; set; }

    /// <summary>
    /// IsnDelivery and IsnAddress are bare ids without navigation properties, so they map no
    /// relationships.
    /// </summary>
    [Display(Name = "RefSend_IsnDelivery_name", ResourceType = typeof(Resources))]
    public long? IsnDelivery { get; set; }

    /// <summary>
    /// SendingType is a nullable enum, so null is stored when no type is chosen. Values come from
    /// the SendingType enum's members.
    /// </summary>
    [Display(Name = "RefSend_SendingType_name", ResourceType = typeof(Resources))]
    public SendingType? SendingType { get; set; }

    [Display(Name = "RefSend_Note_name", ResourceType = typeof(Resources))]
    public string Note { get; set; }

    [Display(Name = "RefSend_EAddress_name", ResourceType = typeof(Resources))]
    public string EAddress { get; set; }

    [Display(Name = "RefSend_IsnAddress_name", ResourceType = typeof(Resources))]
    public long? IsnAddress { get; set; }

    [Display(Name = "RefSend_SendDate_name", ResourceType = typeof(Resources))]
    public DateTime? SendDate { get; set; }

    /// <summary>
    /// DueOrganiz and DueSendingDep are plain strings with no foreign key attribute, unlike DueDep
    /// above.
    /// </summary>
    [Display(Name = "RefSend_DueOrganiz_name", ResourceType = typeof(Resources))]
    public string DueOrganiz { get; set; }

    [Display(Name = "RefSend_DueSendingDep_name", ResourceType = typeof(Resources))]
    public string DueSendingDep { get; set; }

    [Display(Name = "RefSend_Answer_name", ResourceType = typeof(Resources))]
    public long? Answer { get; set; }
}
