using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IOrganizCl : IKeyedEntity
{
    long? IsnNode { get; set; }

    IArOrganizValue ArOrganizValue { get; set; }

    ICollection<IContact> Contacts { get; set; }

    string Due { get; set; }

    long? IsnHighNode { get; set; }

    long? Weight { get; set; }

    string TermExec { get; set; }

    string TermExecType { get; set; }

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
}

internal class OrganizCl : KeyedEntity, IOrganizCl
{
    [Key]
    public long? IsnNode { get; set; }

    public ArOrganizValue ArOrganizValue { get; set; }

    IArOrganizValue IOrganizCl.ArOrganizValue { get => ArOrganizValue; set => ArOrganizValue = (ArOrganizValue)value; }

    [InverseProperty("OrganizCl")]
    public List<Contact> Contacts { get; set; } = new();

    ICollection<IContact> IOrganizCl.Contacts { get => new CollectionAdapter<Contact, IContact>(Contacts); set => Contacts = value?.Cast<Contact>().ToList(); }

    public string Due { get; set; }

    public long? IsnHighNode { get; set; }

    public long? Weight { get; set; }

    public string TermExec { get; set; }

    public string TermExecType { get; set; }

    [ForeignKey(nameof(IsnHighNode))]
    public OrganizCl ParentNode { get; set; }

    IOrganizCl IOrganizCl.ParentNode { get => ParentNode; set => ParentNode = (OrganizCl)value; }

    [InverseProperty("ParentNode")]
    public List<OrganizCl> ChildNodes { get; set; } = new();

    ICollection<IOrganizCl> IOrganizCl.ChildNodes { get => new CollectionAdapter<OrganizCl, IOrganizCl>(ChildNodes); set => ChildNodes = value?.Cast<OrganizCl>().ToList(); }

    public long? IsNode { get; set; }

    public long? Deleted { get; set; }

    public long? InsWho { get; set; }

    public long? UpdWho { get; set; }

    public string Address { get; set; }

    public string Zipcode { get; set; }

    public string City { get; set; }

    public long? IsnRegion { get; set; }
}
