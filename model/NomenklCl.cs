/*
 * Row model keyed by IsnLclassif whose DueDep column also serves as the foreign key to a
 * Department, so EF Core can load the related department through the Department navigation.
 * Callers using INomenklCl see that navigation typed as IDepartment, while the class keeps the
 * concrete type EF needs and converts on access. SevAssociation lives only in memory.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface INomenklCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? Weight { get; set; }

    string DueDep { get; set; }

    IDepartment Department { get; set; }

    string NomNumber { get; set; }

    ISevAssociation SevAssociation { get; set; }

    string Due { get; set; }

    long YearNumber { get; set; }

    long? EDocument { get; set; }

    long? Closed { get; set; }

    string ClassifName { get; set; }

    long? Deleted { get; set; }

    long? Protected { get; set; }
}

[Display(Name = "NomenklCl_name", ResourceType = typeof(Resources))]
internal class NomenklCl : KeyedEntity, INomenklCl
{
    [Display(Name = "NomenklCl_IsnLclassif_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnLclassif { get; set; }

    [Display(Name = "NomenklCl_Weight_name", ResourceType = typeof(Resources))]
    public long? Weight { get; set; }

    [Display(Name = "NomenklCl_DueDep_name", ResourceType = typeof(Resources))]
    public string DueDep { get; set; }

    /// <summary>
    /// With this attribute EF Core takes the string DueDep as the value linking to the related
    /// Department. A null DueDep means no department is linked.
    /// </summary>
    [ForeignKey(nameof(DueDep))]
    public Department Department { get; set; }

    /// <summary>
    /// Setting through the interface casts to Department, so any other IDepartment implementation
    /// throws InvalidCastException. Null passes the cast and clears the navigation.
    /// </summary>
    IDepartment INomenklCl.Department { get => Department; set => Department = (Department)value; }

    [Display(Name = "NomenklCl_NomNumber_name", ResourceType = typeof(Resources))]
    public string NomNumber { get; set; }

    /// <summary>
    /// NotMapped: EF Core neither reads nor writes this value, so it holds only what code assigns
    /// after loading.
    /// </summary>
    [NotMapped]
    public ISevAssociation SevAssociation { get; set; }

    [Display(Name = "NomenklCl_Due_name", ResourceType = typeof(Resources))]
    public string Due { get; set; }

    /// <summary>
    /// YearNumber is the only non-nullable numeric column here, so a new row stores 0 unless it is
    /// set.
    /// </summary>
    [Display(Name = "NomenklCl_YearNumber_name", ResourceType = typeof(Resources))]
    public long YearNumber { get; set; }

    [Display(Name = "NomenklCl_EDocument_name", ResourceType = typeof(Resources))]
    public long? EDocument { get; set; }

    [Display(Name = "NomenklCl_Closed_name", ResourceType = typeof(Resources))]
    public long? Closed { get; set; }

    [Display(Name = "NomenklCl_ClassifName_name", ResourceType = typeof(Resources))]
    public string ClassifName { get; set; }

    [Display(Name = "NomenklCl_Deleted_name", ResourceType = typeof(Resources))]
    public long? Deleted { get; set; }

    [Display(Name = "NomenklCl_Protected_name", ResourceType = typeof(Resources))]
    public long? Protected { get; set; }
}
