/*
 * Defines a contact entity keyed by IsnContact that may belong to an OrganizCl through IsnOrganiz.
 * It holds Surname, Duty, Department, EMail, MedoId and SevIndex strings, the Ordernum, Deleted
 * and IsOrganiz numbers, and InsWho, UpdWho, InsDate and UpdDate. SevAssociation and CbPrintInfos
 * are held only in memory. Callers outside the assembly see the entity only as IContact.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IContact : IKeyedEntity
{
    long? IsnContact { get; set; }

    long? IsnOrganiz { get; set; }

    IOrganizCl OrganizCl { get; set; }

    long? Ordernum { get; set; }

    long? Deleted { get; set; }

    string EMail { get; set; }

    string MedoId { get; set; }

    string SevIndex { get; set; }

    string Surname { get; set; }

    string Duty { get; set; }

    string Department { get; set; }

    ISevAssociation SevAssociation { get; set; }

    ICollection<ICbPrintInfo> CbPrintInfos { get; set; }

    long? InsWho { get; set; }

    long? UpdWho { get; set; }

    DateTime? InsDate { get; set; }

    DateTime? UpdDate { get; set; }

    long? IsOrganiz { get; set; }
}

[Display(Name = "Contact_name", ResourceType = typeof(Resources))]
internal class Contact : KeyedEntity, IContact
{
    /// <summary>
    /// The primary key, chosen by [Key] rather than by naming convention.
    /// </summary>
    [Display(Name = "Contact_IsnContact_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnContact { get; set; }

    /// <summary>
    /// Foreign key for OrganizCl; a null value leaves the contact without an OrganizCl row.
    /// </summary>
    [Display(Name = "Contact_IsnOrganiz_name", ResourceType = typeof(Resources))]
    public long? IsnOrganiz { get; set; }

    /// <summary>
    /// ForeignKey ties this navigation to IsnOrganiz. When both are set, EF Core makes IsnOrganiz
    /// agree with the navigation's key as changes are detected.
    /// </summary>
    [ForeignKey(nameof(IsnOrganiz))]
    public OrganizCl OrganizCl { get; set; }

    /// <summary>
    /// Assigning through IContact accepts only the OrganizCl class or null; any other IOrganizCl
    /// raises InvalidCastException.
    /// </summary>
    IOrganizCl IContact.OrganizCl { get => OrganizCl; set => OrganizCl = (OrganizCl)value; }

    [Display(Name = "Contact_Ordernum_name", ResourceType = typeof(Resources))]
    public long? Ordernum { get; set; }

    [Display(Name = "Contact_Deleted_name", ResourceType = typeof(Resources))]
    public long? Deleted { get; set; }

    [Display(Name = "Contact_EMail_name", ResourceType = typeof(Resources))]
    public string EMail { get; set; }

    [Display(Name = "Contact_MedoId_name", ResourceType = typeof(Resources))]
    public string MedoId { get; set; }

    [Display(Name = "Contact_SevIndex_name", ResourceType = typeof(Resources))]
    public string SevIndex { get; set; }

    [Display(Name = "Contact_Surname_name", ResourceType = typeof(Resources))]
    public string Surname { get; set; }

    [Display(Name = "Contact_Duty_name", ResourceType = typeof(Resources))]
    public string Duty { get; set; }

    [Display(Name = "Contact_Department_name", ResourceType = typeof(Resources))]
    public string Department { get; set; }

    /// <summary>
    /// [NotMapped] keeps SevAssociation out of the table, so its value is gone when the contact is
    /// loaded again; code that needs it must set it itself.
    /// </summary>
    [NotMapped]
    public ISevAssociation SevAssociation { get; set; }

    /// <summary>
    /// Starts as an empty List so callers can add print info at once; EF Core neither saves nor
    /// loads these items.
    /// </summary>
    [NotMapped]
    public ICollection<ICbPrintInfo> CbPrintInfos { get; set; } = new List<ICbPrintInfo>();

    [Display(Name = "Contact_InsWho_name", ResourceType = typeof(Resources))]
    public long? InsWho { get; set; }

    [Display(Name = "Contact_UpdWho_name", ResourceType = typeof(Resources))]
    public long? UpdWho { get; set; }

    [Display(Name = "Contact_InsDate_name", ResourceType = typeof(Resources))]
    public DateTime? InsDate { get; set; }

    [Display(Name = "Contact_UpdDate_name", ResourceType = typeof(Resources))]
    public DateTime? UpdDate { get; set; }

    [Display(Name = "Contact_IsOrganiz_name", ResourceType = typeof(Resources))]
    public long? IsOrganiz { get; set; }
}
