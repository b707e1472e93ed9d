/*
 * Maps a row tying a DocRc, through IsnDocInp, to a Citizen, with an order number, a Needanswer
 * flag value and a phone-number string. The two navigations are exposed through the interface by
 * casting to the concrete entity types.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefLetter : IKeyedEntity
{
    long? IsnRefLetter { get; set; }

    long? IsnDocInp { get; set; }

    long? Ordernum { get; set; }

    IDocRc DocRc { get; set; }

    long? IsnCitizen { get; set; }

    ICitizen Citizen { get; set; }

    long? Needanswer { get; set; }

    string TelNum { get; set; }
}

[Display(Name = "RefLetter_name", ResourceType = typeof(Resources))]
internal class RefLetter : KeyedEntity, IRefLetter
{
    /// <summary>
    /// The primary key is a nullable long. EF Core still needs a value, supplied or generated,
    /// before the row is tracked.
    /// </summary>
    [Display(Name = "RefLetter_IsnRefLetter_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnRefLetter { get; set; }

    [Display(Name = "RefLetter_IsnDocInp_name", ResourceType = typeof(Resources))]
    public long? IsnDocInp { get; set; }

    [Display(Name = "RefLetter_Ordernum_name", ResourceType = typeof(Resources))]
    public long? Ordernum { get; set; }

    /// <summary>
    /// IsnDocInp is the foreign key column for DocRc. Keeping the id and the navigation in step is
    /// left to EF Core's fixup once both are tracked.
    /// </summary>
    [ForeignKey(nameof(IsnDocInp))]
    public DocRc DocRc { get; set; }

    /// <summary>
    /// Assigning an IDocRc that is not the concrete DocRc throws InvalidCastException, and the
    /// Citizen setter below behaves the same way. Null is accepted.
    /// </summary>
    IDocRc IRefLetter.DocRc { get => DocRc; set => DocRc = (DocRc)value; }

    [Display(Name = "RefLetter_IsnCitizen_name", ResourceType = typeof(Resources))]
    public long? IsnCitizen { get; set; }

    [ForeignKey(nameof(IsnCitizen))]
    public Citizen Citizen { get; set; }

    ICitizen IRefLetter.Citizen { get => Citizen; set => Citizen = (Citizen)value; }

    [Display(Name = "RefLetter_Needanswer_name", ResourceType = typeof(Resources))]
    public long? Needanswer { get; set; }

    [Display(Name = "RefLetter_TelNum_name", ResourceType = typeof(Resources))]
    public string TelNum { get; set; }
}
