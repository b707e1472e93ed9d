/*
 * Links a project record to a rubric. IsnRefPrj is the project key, IsnPrjRefRubric the row's own
 * key, and Ordernum a position value. The PrjRc navigation is paired with PrjRc.PrjRefRubrics
 * through InverseProperty on that side.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjRefRubric : IKeyedEntity
{
    long? IsnRefPrj { get; set; }

    long? IsnPrjRefRubric { get; set; }

    long? Ordernum { get; set; }

    IPrjRc PrjRc { get; set; }

    string DueRubric { get; set; }

    IRubricCl RubricCl { get; set; }
}

[Display(Name = "PrjRefRubric_name", ResourceType = typeof(Resources))]
internal class PrjRefRubric : KeyedEntity, IPrjRefRubric
{
    [Display(Name = "PrjRefRubric_IsnRefPrj_name", ResourceType = typeof(Resources))]
    public long? IsnRefPrj { get; set; }

    [Display(Name = "PrjRefRubric_IsnPrjRefRubric_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnPrjRefRubric { get; set; }

    [Display(Name = "PrjRefRubric_Ordernum_name", ResourceType = typeof(Resources))]
    public long? Ordernum { get; set; }

    /// <summary>
    /// Bound to IsnRefPrj, not to a column named IsnPrj.
    /// </summary>
    [ForeignKey(nameof(IsnRefPrj))]
    public PrjRc PrjRc { get; set; }

    IPrjRc IPrjRefRubric.PrjRc { get => PrjRc; set => PrjRc = (PrjRc)value; }

    [Display(Name = "PrjRefRubric_DueRubric_name", ResourceType = typeof(Resources))]
    public string DueRubric { get; set; }

    /// <summary>
    /// No ForeignKey attribute, so DueRubric is not declared here as the key for this reference.
    /// </summary>
    public RubricCl RubricCl { get; set; }

    /// <summary>
    /// Accepts only a concrete RubricCl; other implementations fail the cast.
    /// </summary>
    IRubricCl IPrjRefRubric.RubricCl { get => RubricCl; set => RubricCl = (RubricCl)value; }
}
