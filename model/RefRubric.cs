/*
 * Maps a rubric reference on a document: an ordered row pointing at a DocRc through IsnRefDoc,
 * with a DueRubric string, a KindDoc value and navigations to ArRubricValue and RubricCl. All
 * three navigations are surfaced through IRefRubric by casting to their concrete types.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefRubric : IKeyedEntity
{
    long? IsnRefRubric { get; set; }

    IArRubricValue ArRubricValue { get; set; }

    long? IsnRefDoc { get; set; }

    long? Ordernum { get; set; }

    IDocRc DocRc { get; set; }

    string DueRubric { get; set; }

    IRubricCl RubricCl { get; set; }

    long? KindDoc { get; set; }
}

[Display(Name = "RefRubric_name", ResourceType = typeof(Resources))]
internal class RefRubric : KeyedEntity, IRefRubric
{
    [Display(Name = "RefRubric_IsnRefRubric_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnRefRubric { get; set; }

    /// <summary>
    /// ArRubricValue has no ForeignKey attribute here, so no foreign key property is named for it
    /// on this class.
    /// </summary>
    public ArRubricValue ArRubricValue { get; set; }

    IArRubricValue IRefRubric.ArRubricValue { get => ArRubricValue; set => ArRubricValue = (ArRubricValue)value; }

    [Display(Name = "RefRubric_IsnRefDoc_name", ResourceType = typeof(Resources))]
    public long? IsnRefDoc { get; set; }

    [Display(Name = "RefRubric_Ordernum_name", ResourceType = typeof(Resources))]
    public long? Ordernum { get; set; }

    /// <summary>
    /// IsnRefDoc is the foreign key for DocRc. No delete behaviour is set here, unlike the
    /// cascading RefFile links.
    /// </summary>
    [ForeignKey(nameof(IsnRefDoc))]
    public DocRc DocRc { get; set; }

    IDocRc IRefRubric.DocRc { get => DocRc; set => DocRc = (DocRc)value; }

    [Display(Name = "RefRubric_DueRubric_name", ResourceType = typeof(Resources))]
    public string DueRubric { get; set; }

    /// <summary>
    /// RubricCl also names no foreign key, although DueRubric sits alongside it as a plain string
    /// column.
    /// </summary>
    public RubricCl RubricCl { get; set; }

    /// <summary>
    /// A non-RubricCl implementation passed through the interface throws InvalidCastException,
    /// while null clears the reference.
    /// </summary>
    IRubricCl IRefRubric.RubricCl { get => RubricCl; set => RubricCl = (RubricCl)value; }

    [Display(Name = "RefRubric_KindDoc_name", ResourceType = typeof(Resources))]
    public long? KindDoc { get; set; }
}
