/*
 * Defines the stored shape of a RefVisa record: a public interface for callers and an internal
 * class that the storage layer maps, with each column's display name drawn from resource keys. The
 * class links to one DocRc through IsnDocOut and to one Department through the string DuePerson.
 * Both links reach interface callers through explicit members that cast to the concrete classes.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefVisa : IKeyedEntity
{
    long? IsnRefVisa { get; set; }

    long? IsnDocOut { get; set; }

    long? Ordernum { get; set; }

    IDocRc DocRc { get; set; }

    string DuePerson { get; set; }

    IDepartment Person { get; set; }

    DateTime? VisaDate { get; set; }

    string Note { get; set; }
}

[Display(Name = "RefVisa_name", ResourceType = typeof(Resources))]
internal class RefVisa : KeyedEntity, IRefVisa
{
    [Display(Name = "RefVisa_IsnRefVisa_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnRefVisa { get; set; }

    [Display(Name = "RefVisa_IsnDocOut_name", ResourceType = typeof(Resources))]
    public long? IsnDocOut { get; set; }

    [Display(Name = "RefVisa_Ordernum_name", ResourceType = typeof(Resources))]
    public long? Ordernum { get; set; }

    [ForeignKey(nameof(IsnDocOut))]
    public DocRc DocRc { get; set; }

    /// <summary>
    /// Assigning any IDocRc that is not a DocRc throws InvalidCastException, and assigning null
    /// clears the link.
    /// </summary>
    IDocRc IRefVisa.DocRc { get => DocRc; set => DocRc = (DocRc)value; }

    [Display(Name = "RefVisa_DuePerson_name", ResourceType = typeof(Resources))]
    public string DuePerson { get; set; }

    [ForeignKey(nameof(DuePerson))]
    public Department Person { get; set; }

    /// <summary>
    /// The same cast rule applies here: the value must be a Department or null.
    /// </summary>
    IDepartment IRefVisa.Person { get => Person; set => Person = (Department)value; }

    [Display(Name = "RefVisa_VisaDate_name", ResourceType = typeof(Resources))]
    public DateTime? VisaDate { get; set; }

    [Display(Name = "RefVisa_Note_name", ResourceType = typeof(Resources))]
    public string Note { get; set; }
}
