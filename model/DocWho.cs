/*
 * Defines the entity that links a document to a person with an order number. It has the same shape
 * as DocExe: IsnDoc joins it to DocRc, where it appears in DocRc.DocWho, and DuePerson joins it to
 * a Department.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDocWho : IKeyedEntity
{
    long? IsnDoc { get; set; }

    long? IsnDocWho { get; set; }

    long? Ordernum { get; set; }

    IDocRc DocRc { get; set; }

    string DuePerson { get; set; }

    IDepartment Person { get; set; }

    long? KindDoc { get; set; }
}

[Display(Name = "DocWho_name", ResourceType = typeof(Resources))]
internal class DocWho : KeyedEntity, IDocWho
{
    [Display(Name = "DocWho_IsnDoc_name", ResourceType = typeof(Resources))]
    public long? IsnDoc { get; set; }

    /// <summary>
    /// Primary key of the row, declared nullable.
    /// </summary>
    [Display(Name = "DocWho_IsnDocWho_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnDocWho { get; set; }

    /// <summary>
    /// Nullable, and no attribute here makes it unique, so two rows for the same document may share
    /// an Ordernum or have none.
    /// </summary>
    [Display(Name = "DocWho_Ordernum_name", ResourceType = typeof(Resources))]
    public long? Ordernum { get; set; }

    [ForeignKey(nameof(IsnDoc))]
    public DocRc DocRc { get; set; }

    /// <summary>
    /// The setter casts, so only a DocRc or null may be assigned through IDocWho.
    /// </summary>
    IDocRc IDocWho.DocRc { get => DocRc; set => DocRc = (DocRc)value; }

    [Display(Name = "DocWho_DuePerson_name", ResourceType = typeof(Resources))]
    public string DuePerson { get; set; }

    /// <summary>
    /// DuePerson is the foreign key for Person; the explicit setter below accepts only a Department
    /// or null.
    /// </summary>
    [ForeignKey(nameof(DuePerson))]
    public Department Person { get; set; }

    IDepartment IDocWho.Person { get => Person; set => Person = (Department)value; }

    [Display(Name = "DocWho_KindDoc_name", ResourceType = typeof(Resources))]
    public long? KindDoc { get; set; }
}
