/*
 * Maps a row keyed by its Due string, holding a second Due value in DueReplace, a StartDate to
 * EndDate range, a Reason and a History string. DueReplace doubles as the foreign key that loads
 * DepartmentReplace, which the interface exposes as IDepartment while the class holds the concrete
 * Department.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDepReplace : IKeyedEntity
{
    string Due { get; set; }

    string DueReplace { get; set; }

    IDepartment DepartmentReplace { get; set; }

    DateTime? StartDate { get; set; }

    DateTime? EndDate { get; set; }

    string Reason { get; set; }

    string History { get; set; }
}

[Display(Name = "DepReplace_name", ResourceType = typeof(Resources))]
internal class DepReplace : KeyedEntity, IDepReplace
{
    [Display(Name = "DepReplace_Due_name", ResourceType = typeof(Resources))]
    [Key]
    public string Due { get; set; }

    [Display(Name = "DepReplace_DueReplace_name", ResourceType = typeof(Resources))]
    public string DueReplace { get; set; }

    /// <summary>
    /// DueReplace is a string because Department is keyed by its string Due property.
    /// </summary>
    [ForeignKey(nameof(DueReplace))]
    public Department DepartmentReplace { get; set; }

    /// <summary>
    /// The setter casts to Department, so assigning any other IDepartment implementation throws
    /// InvalidCastException, while null passes through and clears the link.
    /// </summary>
    IDepartment IDepReplace.DepartmentReplace { get => DepartmentReplace; set => DepartmentReplace = (Department)value; }

    [Display(Name = "DepReplace_StartDate_name", ResourceType = typeof(Resources))]
    public DateTime? StartDate { get; set; }

    [Display(Name = "DepReplace_EndDate_name", ResourceType = typeof(Resources))]
    public DateTime? EndDate { get; set; }

    [Display(Name = "DepReplace_Reason_name", ResourceType = typeof(Resources))]
    public string Reason { get; set; }

    [Display(Name = "DepReplace_History_name", ResourceType = typeof(Resources))]
    public string History { get; set; }
}
