using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface INomenklCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? Weight { get; set; }

    string DueDep { get; set; }

    IDepartment Department { get; set; }

    string NomNumber { get; set; }
}

internal class NomenklCl : KeyedEntity, INomenklCl
{
    [Key]
    public long? IsnLclassif { get; set; }

    public long? Weight { get; set; }

    public string DueDep { get; set; }

    [ForeignKey(nameof(DueDep))]
    public Department Department { get; set; }

    IDepartment INomenklCl.Department { get => Department; set => Department = (Department)value; }

    public string NomNumber { get; set; }
}
