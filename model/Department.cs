using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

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
}

internal class Department : KeyedEntity, IDepartment
{
    [Key]
    public string Due { get; set; }

    public string Surname { get; set; }

    public string Duty { get; set; }

    public string DepartmentDue { get; set; }

    public string DueLinkOrganiz { get; set; }

    public OrganizCl LinkOrganizCl { get; set; }

    IOrganizCl IDepartment.LinkOrganizCl { get => LinkOrganizCl; set => LinkOrganizCl = (OrganizCl)value; }

    public long? IsnNode { get; set; }

    public Contact Contact { get; set; }

    IContact IDepartment.Contact { get => Contact; set => Contact = (Contact)value; }

    public long? IsnContact { get; set; }

    public long? IsnCabinet { get; set; }

    public long? IsnHighNode { get; set; }

    public long? Weight { get; set; }

    public long? OrderNum { get; set; }

    [ForeignKey(nameof(IsnHighNode))]
    public Department ParentNode { get; set; }

    IDepartment IDepartment.ParentNode { get => ParentNode; set => ParentNode = (Department)value; }

    [InverseProperty("ParentNode")]
    public List<Department> ChildNodes { get; set; } = new();

    ICollection<IDepartment> IDepartment.ChildNodes { get => new CollectionAdapter<Department, IDepartment>(ChildNodes); set => ChildNodes = value?.Cast<Department>().ToList(); }

    public string DepartmentIndex { get; set; }

    public long? Deleted { get; set; }

    public string ClassifName { get; set; }

    public long? ExpeditionFlag { get; set; }

    public long? IsNode { get; set; }

    public string CardName { get; set; }

    public long? CardFlag { get; set; }

    public long? PostH { get; set; }

    public string Code { get; set; }

    public DateTime? StartDate { get; set; }

    public DateTime? EndDate { get; set; }
}
