/*
 * Defines the entity that links a document to a person and records a signing date. It has the same
 * shape as DocExe and DocWho: it joins DocRc through IsnDoc and Department through DuePerson, and
 * adds SignDate.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDocSign : IKeyedEntity
{
    long? IsnDoc { get; set; }

    long? IsnDocSign { get; set; }

    long? Ordernum { get; set; }

    IDocRc DocRc { get; set; }

    string DuePerson { get; set; }

    IDepartment Person { get; set; }

    DateTime? SignDate { get; set; }

    long? KindDoc { get; set; }
}

[Display(Name = "DocSign_name", ResourceType = typeof(Resources))]
internal class DocSign : KeyedEntity, IDocSign
{
    [Display(Name = "DocSign_IsnDoc_name", ResourceType = typeof(Resources))]
    public long? IsnDoc { get; set; }

    /// <summary>
    /// Primary key of the row, declared nullable.
    /// </summary>
    [Display(Name = "DocSign_IsnDocSign_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnDocSign { get; set; }

    [Display(Name = "DocSign_Ordernum_name", ResourceType = typeof(Resources))]
    public long? Ordernum { get; set; }

    /// <summary>
    /// IsnDoc is the foreign key, and DocRc.DocSigns is the other end of this navigation. Changing
    /// IsnDoc moves the row into another document's DocSigns.
    /// </summary>
    [ForeignKey(nameof(IsnDoc))]
    public DocRc DocRc { get; set; }

    /// <summary>
    /// The setter casts, so only a DocRc or null may be assigned through IDocSign; any other IDocRc
    /// throws InvalidCastException.
    /// </summary>
    IDocRc IDocSign.DocRc { get => DocRc; set => DocRc = (DocRc)value; }

    [Display(Name = "DocSign_DuePerson_name", ResourceType = typeof(Resources))]
    public string DuePerson { get; set; }

    [ForeignKey(nameof(DuePerson))]
    public Department Person { get; set; }

    /// <summary>
    /// Same casting rule for Person: only a Department or null may be assigned through IDocSign.
    /// </summary>
    IDepartment IDocSign.Person { get => Person; set => Person = (Department)value; }

    /// <summary>
    /// Nullable, so a row can exist before or without a SignDate.
    /// </summary>
    [Display(Name = "DocSign_SignDate_name", ResourceType = typeof(Resources))]
    public DateTime? SignDate { get; set; }

    [Display(Name = "DocSign_KindDoc_name", ResourceType = typeof(Resources))]
    public long? KindDoc { get; set; }
}
