/*
 * Maps an entry attached to a document through IsnDocOut, naming a Contact and recording a
 * SoispDate, SoispNum, SoispPerson and DueOrganiz. Both navigations are exposed through IRefSoisp
 * by explicit members that cast to the concrete DocRc and Contact.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefSoisp : IKeyedEntity
{
    long? IsnRefSoisp { get; set; }

    long? IsnDocOut { get; set; }

    long? Ordernum { get; set; }

    IDocRc DocRc { get; set; }

    long? IsnContact { get; set; }

    IContact Contact { get; set; }

    DateTime? SoispDate { get; set; }

    string SoispNum { get; set; }

    string SoispPerson { get; set; }

    string DueOrganiz { get; set; }
}

[Display(Name = "RefSoisp_name", ResourceType = typeof(Resources))]
internal class RefSoisp : KeyedEntity, IRefSoisp
{
    /// <summary>
    /// IsnRefSoisp is the single primary key, stored as a nullable long. EF Core needs a value
    /// before tracking.
    /// </summary>
    [Display(Name = "RefSoisp_IsnRefSoisp_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnRefSoisp { get; set; }

    [Display(Name = "RefSoisp_IsnDocOut_name", ResourceType = typeof(Resources))]
    public long? IsnDocOut { get; set; }

    [Display(Name = "RefSoisp_Ordernum_name", ResourceType = typeof(Resources))]
    public long? Ordernum { get; set; }

    /// <summary>
    /// The DocRc link uses IsnDocOut as its foreign key. The other DocRc-linked types in this model
    /// use IsnDocInp or IsnRefDoc, so the column name differs per entity.
    /// </summary>
    [ForeignKey(nameof(IsnDocOut))]
    public DocRc DocRc { get; set; }

    IDocRc IRefSoisp.DocRc { get => DocRc; set => DocRc = (DocRc)value; }

    [Display(Name = "RefSoisp_IsnContact_name", ResourceType = typeof(Resources))]
    public long? IsnContact { get; set; }

    /// <summary>
    /// IsnContact is nullable, so the Contact link is optional. No delete behaviour is set on it
    /// here.
    /// </summary>
    [ForeignKey(nameof(IsnContact))]
    public Contact Contact { get; set; }

    IContact IRefSoisp.Contact { get => Contact; set => Contact = (Contact)value; }

    [Display(Name = "RefSoisp_SoispDate_name", ResourceType = typeof(Resources))]
    public DateTime? SoispDate { get; set; }

    [Display(Name = "RefSoisp_SoispNum_name", ResourceType = typeof(Resources))]
    public string SoispNum { get; set; }

    [Display(Name = "RefSoisp_SoispPerson_name", ResourceType = typeof(Resources))]
    public string SoispPerson { get; set; }

    /// <summary>
    /// DueOrganiz is a plain string column with no relationship mapped from it.
    /// </summary>
    [Display(Name = "RefSoisp_DueOrganiz_name", ResourceType = typeof(Resources))]
    public string DueOrganiz { get; set; }
}
