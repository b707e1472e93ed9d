/*
 * Maps department records keyed by the string Due, with the public IDepartment interface wrapping
 * the internal Department class that the storage layer maps. ParentNode is named by IsnHighNode,
 * and ChildNodes is the inverse side of that same link, so the two describe one self-reference.
 * Contact is loaded through IsnContact, while SevAssociation, CbPrintInfos, ClassifItemTags and
 * PhotoContents are NotMapped and exist only in memory. Interface members that return related
 * entities are explicit implementations that cast to the concrete classes, so only those classes
 * can be assigned through the interface.
 */
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Blob;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDepartment : IKeyedEntity
{
    string Due { get; set; }

    string Surname { get; set; }

    string Duty { get; set; }

    string DepartmentDue { get; set; }

    string DueLinkOrganiz { get; set; }

    IOrganizCl LinkOrganizCl { get; set; }

    long? IsnNode { get; set; }

    IContact Contact { get; set; }

    long? IsnContact { get; set; }

    long? IsnCabinet { get; set; }

    long? IsnHighNode { get; set; }

    long? Weight { get; set; }

    long? OrderNum { get; set; }

    IDepartment ParentNode { get; set; }

    ICollection<IDepartment> ChildNodes { get; set; }

    string DepartmentIndex { get; set; }

    long? Deleted { get; set; }

    string ClassifName { get; set; }

    long? ExpeditionFlag { get; set; }

    long? IsNode { get; set; }

    string CardName { get; set; }

    long? CardFlag { get; set; }

    long? PostH { get; set; }

    string Code { get; set; }

    DateTime? StartDate { get; set; }

    DateTime? EndDate { get; set; }

    ISevAssociation SevAssociation { get; set; }

    long? Layer { get; set; }

    long? Protected { get; set; }

    ICollection<ICbPrintInfo> CbPrintInfos { get; set; }

    ICollection<IClassifItemTag> ClassifItemTags { get; set; }

    long? InsWho { get; set; }

    long? UpdWho { get; set; }

    DateTime? InsDate { get; set; }

    DateTime? UpdDate { get; set; }

    long? NumcreationFlag { get; set; }

    long? IsnPhoto { get; set; }

    Handle PhotoContents { get; set; }

    string DueExt { get; set; }
}

[Display(Name = "Department_name", ResourceType = typeof(Resources))]
internal class Department : KeyedEntity, IDepartment
{
    /// <summary>
    /// The key is a string, which is why DepReplace and DepartmentRepl point here through string
    /// columns.
    /// </summary>
    [Display(Name = "Department_Due_name", ResourceType = typeof(Resources))]
    [Key]
    public string Due { get; set; }

    [Display(Name = "Department_Surname_name", ResourceType = typeof(Resources))]
    public string Surname { get; set; }

    [Display(Name = "Department_Duty_name", ResourceType = typeof(Resources))]
    public string Duty { get; set; }

    [Display(Name = "Department_DepartmentDue_name", ResourceType = typeof(Resources))]
    public string DepartmentDue { get; set; }

    [Display(Name = "Department_DueLinkOrganiz_name", ResourceType = typeof(Resources))]
    public string DueLinkOrganiz { get; set; }

    /// <summary>
    /// Unlike the other navigations in this class it carries no ForeignKey attribute, so nothing
    /// here ties it to DueLinkOrganiz.
    /// </summary>
    public OrganizCl LinkOrganizCl { get; set; }

    /// <summary>
    /// Casting setter: a value that is not an OrganizCl throws InvalidCastException; null clears
    /// the reference.
    /// </summary>
    IOrganizCl IDepartment.LinkOrganizCl { get => LinkOrganizCl; set => LinkOrganizCl = (OrganizCl)value; }

    [Display(Name = "Department_IsnNode_name", ResourceType = typeof(Resources))]
    public long? IsnNode { get; set; }

    /// <summary>
    /// Names IsnContact, declared below, as the column behind this navigation; the attribute refers
    /// to it by name, so declaration order does not matter.
    /// </summary>
    [ForeignKey(nameof(IsnContact))]
    public Contact Contact { get; set; }

    IContact IDepartment.Contact { get => Contact; set => Contact = (Contact)value; }

    [Display(Name = "Department_IsnContact_name", ResourceType = typeof(Resources))]
    public long? IsnContact { get; set; }

    [Display(Name = "Department_IsnCabinet_name", ResourceType = typeof(Resources))]
    public long? IsnCabinet { get; set; }

    [Display(Name = "Department_IsnHighNode_name", ResourceType = typeof(Resources))]
    public long? IsnHighNode { get; set; }

    [Display(Name = "Department_Weight_name", ResourceType = typeof(Resources))]
    public long? Weight { get; set; }

    [Display(Name = "Department_OrderNum_name", ResourceType = typeof(Resources))]
    public long? OrderNum { get; set; }

    [ForeignKey(nameof(IsnHighNode))]
    public Department ParentNode { get; set; }

    /// <summary>
    /// The cast means only Department instances can be assigned as a parent through the interface.
    /// </summary>
    IDepartment IDepartment.ParentNode { get => ParentNode; set => ParentNode = (Department)value; }

    /// <summary>
    /// InverseProperty ties this list to ParentNode, so the two form one parent-child relationship
    /// rather than two; the list starts empty, not null.
    /// </summary>
    [InverseProperty("ParentNode")]
    public List<Department> ChildNodes { get; set; } = new();

    /// <summary>
    /// The getter builds a new CollectionAdapter over ChildNodes on every call rather than caching
    /// one. The setter copies the given items into a new list, so later changes to the caller's
    /// collection are not seen; null sets ChildNodes to null, and an item that is not a Department
    /// throws InvalidCastException while the copy is built.
    /// </summary>
    ICollection<IDepartment> IDepartment.ChildNodes { get => new CollectionAdapter<Department, IDepartment>(ChildNodes); set => ChildNodes = value?.Cast<Department>().ToList(); }

    [Display(Name = "Department_DepartmentIndex_name", ResourceType = typeof(Resources))]
    public string DepartmentIndex { get; set; }

    [Display(Name = "Department_Deleted_name", ResourceType = typeof(Resources))]
    public long? Deleted { get; set; }

    [Display(Name = "Department_ClassifName_name", ResourceType = typeof(Resources))]
    public string ClassifName { get; set; }

    [Display(Name = "Department_ExpeditionFlag_name", ResourceType = typeof(Resources))]
    public long? ExpeditionFlag { get; set; }

    [Display(Name = "Department_IsNode_name", ResourceType = typeof(Resources))]
    public long? IsNode { get; set; }

    [Display(Name = "Department_CardName_name", ResourceType = typeof(Resources))]
    public string CardName { get; set; }

    [Display(Name = "Department_CardFlag_name", ResourceType = typeof(Resources))]
    public long? CardFlag { get; set; }

    [Display(Name = "Department_PostH_name", ResourceType = typeof(Resources))]
    public long? PostH { get; set; }

    [Display(Name = "Department_Code_name", ResourceType = typeof(Resources))]
    public string Code { get; set; }

    [Display(Name = "Department_StartDate_name", ResourceType = typeof(Resources))]
    public DateTime? StartDate { get; set; }

    [Display(Name = "Department_EndDate_name", ResourceType = typeof(Resources))]
    public DateTime? EndDate { get; set; }

    /// <summary>
    /// Held in memory only; never read from or written to storage.
    /// </summary>
    [NotMapped]
    public ISevAssociation SevAssociation { get; set; }

    [Display(Name = "Department_Layer_name", ResourceType = typeof(Resources))]
    public long? Layer { get; set; }

    [Display(Name = "Department_Protected_name", ResourceType = typeof(Resources))]
    public long? Protected { get; set; }

    /// <summary>
    /// Both collections are NotMapped and start as empty lists, so callers can add to them without
    /// a null check until something assigns null.
    /// </summary>
    [NotMapped]
    public ICollection<ICbPrintInfo> CbPrintInfos { get; set; } = new List<ICbPrintInfo>();

    [NotMapped]
    public ICollection<IClassifItemTag> ClassifItemTags { get; set; } = new List<IClassifItemTag>();

    /// <summary>
    /// InsWho, UpdWho, InsDate and UpdDate are plain values; nothing in this class sets them, so
    /// callers must assign them.
    /// </summary>
    [Display(Name = "Department_InsWho_name", ResourceType = typeof(Resources))]
    public long? InsWho { get; set; }

    [Display(Name = "Department_UpdWho_name", ResourceType = typeof(Resources))]
    public long? UpdWho { get; set; }

    [Display(Name = "Department_InsDate_name", ResourceType = typeof(Resources))]
    public DateTime? InsDate { get; set; }

    [Display(Name = "Department_UpdDate_name", ResourceType = typeof(Resources))]
    public DateTime? UpdDate { get; set; }

    [Display(Name = "Department_NumcreationFlag_name", ResourceType = typeof(Resources))]
    public long? NumcreationFlag { get; set; }

    /// <summary>
    /// IsnPhoto is the stored column, while PhotoContents below is a NotMapped Handle that loading
    /// the record does not fill.
    /// </summary>
    [Display(Name = "Department_IsnPhoto_name", ResourceType = typeof(Resources))]
    public long? IsnPhoto { get; set; }

    [NotMapped]
    public Handle PhotoContents { get; set; }

    [Display(Name = "Department_DueExt_name", ResourceType = typeof(Resources))]
    public string DueExt { get; set; }
}
