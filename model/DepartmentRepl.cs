/*
 * Maps a row holding two department Due strings and a StartDate to EndDate range, keyed by the
 * nullable IsnDepartmentRepl. Only DueReplaces loads a Department through a navigation; DueDep is
 * a plain string with no navigation here.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDepartmentRepl : IKeyedEntity
{
    long? IsnDepartmentRepl { get; set; }

    string DueDep { get; set; }

    string DueReplaces { get; set; }

    IDepartment ReplacesDepartment { get; set; }

    DateTime? StartDate { get; set; }

    DateTime? EndDate { get; set; }
}

[Display(Name = "DepartmentRepl_name", ResourceType = typeof(Resources))]
internal class DepartmentRepl : KeyedEntity, IDepartmentRepl
{
    [Display(Name = "DepartmentRepl_IsnDepartmentRepl_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnDepartmentRepl { get; set; }

    [Display(Name = "DepartmentRepl_DueDep_name", ResourceType = typeof(Resources))]
    public string DueDep { get; set; }

    [Display(Name = "DepartmentRepl_DueReplaces_name", ResourceType = typeof(Resources))]
    public string DueReplaces { get; set; }

    /// <summary>
    /// DueReplaces is a string to match the string Due key of Department.
    /// </summary>
    [ForeignKey(nameof(DueReplaces))]
    public Department ReplacesDepartment { get; set; }

    /// <summary>
    /// Assigning an IDepartment that is not a Department throws InvalidCastException; null clears
    /// the link.
    /// </summary>
    IDepartment IDepartmentRepl.ReplacesDepartment { get => ReplacesDepartment; set => ReplacesDepartment = (Department)value; }

    /// <summary>
    /// Both dates are nullable, and nothing here checks that StartDate comes before EndDate.
    /// </summary>
    [Display(Name = "DepartmentRepl_StartDate_name", ResourceType = typeof(Resources))]
    public DateTime? StartDate { get; set; }

    [Display(Name = "DepartmentRepl_EndDate_name", ResourceType = typeof(Resources))]
    public DateTime? EndDate { get; set; }
}
