/*
 * Defines the entity that links one document record to one person. Callers see it as IDocExe,
 * while EF Core maps the concrete DocExe class. The DocRc navigation is joined through IsnDoc, and
 * the Person navigation is joined through the DuePerson string.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDocExe : IKeyedEntity
{
    long? IsnDoc { get; set; }

    long? IsnDocExe { get; set; }

    long? Ordernum { get; set; }

    IDocRc DocRc { get; set; }

    string DuePerson { get; set; }

    IDepartment Person { get; set; }

    long? KindDoc { get; set; }
}

[Display(Name = "DocExe_name", ResourceType = typeof(Resources))]
internal class DocExe : KeyedEntity, IDocExe
{
    [Display(Name = "DocExe_IsnDoc_name", ResourceType = typeof(Resources))]
    public long? IsnDoc { get; set; }

    /// <summary>
    /// Primary key of the row. It is declared nullable, like the keys of the other entities here.
    /// </summary>
    [Display(Name = "DocExe_IsnDocExe_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnDocExe { get; set; }

    [Display(Name = "DocExe_Ordernum_name", ResourceType = typeof(Resources))]
    public long? Ordernum { get; set; }

    /// <summary>
    /// IsnDoc is the foreign key for this navigation, and DocRc.DocExes is its other end. A DocExe
    /// with IsnDoc 12 therefore loads into the DocExes list of the DocRc whose IsnDoc is 12.
    /// </summary>
    [ForeignKey(nameof(IsnDoc))]
    public DocRc DocRc { get; set; }

    /// <summary>
    /// Explicit interface view of DocRc. The setter casts, so assigning anything other than a DocRc
    /// or null through IDocExe throws InvalidCastException.
    /// </summary>
    IDocRc IDocExe.DocRc { get => DocRc; set => DocRc = (DocRc)value; }

    [Display(Name = "DocExe_DuePerson_name", ResourceType = typeof(Resources))]
    public string DuePerson { get; set; }

    /// <summary>
    /// DuePerson is the foreign key for Person, so a null DuePerson leaves Person with nothing to
    /// load.
    /// </summary>
    [ForeignKey(nameof(DuePerson))]
    public Department Person { get; set; }

    IDepartment IDocExe.Person { get => Person; set => Person = (Department)value; }

    [Display(Name = "DocExe_KindDoc_name", ResourceType = typeof(Resources))]
    public long? KindDoc { get; set; }
}
