using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDepartment : IKeyedEntity
{
    string Due { get; set; }

    string Surname { get; set; }

    string Duty { get; set; }

    string DepartmentDue { get; set; }
}

internal class Department : KeyedEntity, IDepartment
{
    [Key]
    public string Due { get; set; }

    public string Surname { get; set; }

    public string Duty { get; set; }

    public string DepartmentDue { get; set; }
}
