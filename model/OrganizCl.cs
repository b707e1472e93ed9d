/*
 * Row model for a tree of nodes. Each row is keyed by IsnNode and points to its parent through
 * IsnHighNode, so EF Core can load ParentNode and ChildNodes as the two ends of one
 * self-reference. It also holds an ArOrganizValue navigation, a Contacts list paired with
 * Contact.OrganizCl, address fields and audit columns. Interface members expose the concrete lists
 * and navigations as interface types by wrapping or casting. The print info, tag and address
 * collections, along with SevAssociation, live only in memory.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IOrganizCl : IKeyedEntity
{
    long? IsnNode { get; set; }

    IArOrganizValue ArOrganizValue { get; set; }

    ICollection<IContact> Contacts { get; set; }

    string Due { get; set; }

    long? IsnHighNode { get; set; }

    long? Weight { get; set; }

    long? TermExec { get; set; }

    TermExecType? TermExecType { get; set; }

    IOrganizCl ParentNode { get; set; }

    ICollection<IOrganizCl> ChildNodes { get; set; }

    long? IsNode { get; set; }

    long? Deleted { get; set; }

    long? InsWho { get; set; }

    long? UpdWho { get; set; }

    string Address { get; set; }

    string Zipcode { get; set; }

    string City { get; set; }

    long? IsnRegion { get; set; }

    ISevAssociation SevAssociation { get; set; }

    long? Layer { get; set; }

    long? Protected { get; set; }

    string ClassifName { get; set; }

    ICollection<ICbPrintInfo> CbPrintInfos { get; set; }

    ICollection<IClassifItemTag> ClassifItemTags { get; set; }

    ICollection<IAddress> Addresses { get; set; }

    DateTime? InsDate { get; set; }

    DateTime? UpdDate { get; set; }
}

[Display(Name = "OrganizCl_name", ResourceType = typeof(Resources))]
internal class OrganizCl : KeyedEntity, IOrganizCl
{
    [Display(Name = "OrganizCl_IsnNode_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnNode { get; set; }

    /// <summary>
    /// ArOrganizValue has no ForeignKey attribute, so this class does not fix which column links
    /// it.
    /// </summary>
    public ArOrganizValue ArOrganizValue { get; set; }

    IArOrganizValue IOrganizCl.ArOrganizValue { get => ArOrganizValue; set => ArOrganizValue = (ArOrganizValue)value; }

    /// <summary>
    /// InverseProperty pairs this list with the OrganizCl navigation on Contact, so EF Core builds
    /// one relationship rather than two. The list starts empty, so new nodes can be added to
    /// without a null check.
    /// </summary>
    [InverseProperty("OrganizCl")]
    public List<Contact> Contacts { get; set; } = new();

    /// <summary>
    /// The getter builds a new CollectionAdapter over the same list on every read. The setter casts
    /// every element to Contact and copies them into a new list, so an element of another IContact
    /// type throws InvalidCastException during the set, and a null value leaves Contacts null.
    /// </summary>
    ICollection<IContact> IOrganizCl.Contacts { get => new CollectionAdapter<Contact, IContact>(Contacts); set => Contacts = value?.Cast<Contact>().ToList(); }

    [Display(Name = "OrganizCl_Due_name", ResourceType = typeof(Resources))]
    public string Due { get; set; }

    [Display(Name = "OrganizCl_IsnHighNode_name", ResourceType = typeof(Resources))]
    public long? IsnHighNode { get; set; }

    [Display(Name = "OrganizCl_Weight_name", ResourceType = typeof(Resources))]
    public long? Weight { get; set; }

    [Display(Name = "OrganizCl_TermExec_name", ResourceType = typeof(Resources))]
    public long? TermExec { get; set; }

    [Display(Name = "OrganizCl_TermExecType_name", ResourceType = typeof(Resources))]
    public TermExecType? TermExecType { get; set; }

    /// <summary>
    /// IsnHighNode holds the parent's IsnNode, and a null value means the row has no parent. For
    /// example, a row with IsnHighNode 7 gets ParentNode set to the row whose IsnNode is 7 and
    /// appears in that row's ChildNodes.
    /// </summary>
    [ForeignKey(nameof(IsnHighNode))]
    public OrganizCl ParentNode { get; set; }

    /// <summary>
    /// Casts to OrganizCl on set: another IOrganizCl implementation throws InvalidCastException,
    /// and null clears the parent.
    /// </summary>
    IOrganizCl IOrganizCl.ParentNode { get => ParentNode; set => ParentNode = (OrganizCl)value; }

    /// <summary>
    /// Pairs with ParentNode so both sides describe one relationship. The list starts empty and is
    /// filled when EF Core loads or fixes up child rows.
    /// </summary>
    [InverseProperty("ParentNode")]
    public List<OrganizCl> ChildNodes { get; set; } = new();

    /// <summary>
    /// Works like Contacts: each read returns a fresh adapter, and a write must contain only
    /// OrganizCl instances or be null.
    /// </summary>
    ICollection<IOrganizCl> IOrganizCl.ChildNodes { get => new CollectionAdapter<OrganizCl, IOrganizCl>(ChildNodes); set => ChildNodes = value?.Cast<OrganizCl>().ToList(); }

    [Display(Name = "OrganizCl_IsNode_name", ResourceType = typeof(Resources))]
    public long? IsNode { get; set; }

    [Display(Name = "OrganizCl_Deleted_name", ResourceType = typeof(Resources))]
    public long? Deleted { get; set; }

    [Display(Name = "OrganizCl_InsWho_name", ResourceType = typeof(Resources))]
    public long? InsWho { get; set; }

    [Display(Name = "OrganizCl_UpdWho_name", ResourceType = typeof(Resources))]
    public long? UpdWho { get; set; }

    [Display(Name = "OrganizCl_Address_name", ResourceType = typeof(Resources))]
    public string Address { get; set; }

    [Display(Name = "OrganizCl_Zipcode_name", ResourceType = typeof(Resources))]
    public string Zipcode { get; set; }

    [Display(Name = "OrganizCl_City_name", ResourceType = typeof(Resources))]
    public string City { get; set; }

    [Display(Name = "OrganizCl_IsnRegion_name", ResourceType = typeof(Resources))]
    public long? IsnRegion { get; set; }

    [NotMapped]
    public ISevAssociation SevAssociation { get; set; }

    [Display(Name = "OrganizCl_Layer_name", ResourceType = typeof(Resources))]
    public long? Layer { get; set; }

    [Display(Name = "OrganizCl_Protected_name", ResourceType = typeof(Resources))]
    public long? Protected { get; set; }

    [Display(Name = "OrganizCl_ClassifName_name", ResourceType = typeof(Resources))]
    public string ClassifName { get; set; }

    /// <summary>
    /// These three NotMapped collections start as empty lists and are never saved by EF Core.
    /// Unlike Contacts they are plain interface-typed lists, so any implementation can be added.
    /// </summary>
    [NotMapped]
    public ICollection<ICbPrintInfo> CbPrintInfos { get; set; } = new List<ICbPrintInfo>();

    [NotMapped]
    public ICollection<IClassifItemTag> ClassifItemTags { get; set; } = new List<IClassifItemTag>();

    [NotMapped]
    public ICollection<IAddress> Addresses { get; set; } = new List<IAddress>();

    [Display(Name = "OrganizCl_InsDate_name", ResourceType = typeof(Resources))]
    public DateTime? InsDate { get; set; }

    [Display(Name = "OrganizCl_UpdDate_name", ResourceType = typeof(Resources))]
    public DateTime? UpdDate { get; set; }
}
