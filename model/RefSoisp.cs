using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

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
}

internal class RefSoisp : KeyedEntity, IRefSoisp
{
    [Key]
    public long? IsnRefSoisp { get; set; }

    public long? IsnDocOut { get; set; }

    public long? Ordernum { get; set; }

    [ForeignKey(nameof(IsnDocOut))]
    public DocRc DocRc { get; set; }

    IDocRc IRefSoisp.DocRc { get => DocRc; set => DocRc = (DocRc)value; }

    public long? IsnContact { get; set; }

    [ForeignKey(nameof(IsnContact))]
    public Contact Contact { get; set; }

    IContact IRefSoisp.Contact { get => Contact; set => Contact = (Contact)value; }

    public DateTime? SoispDate { get; set; }

    public string SoispNum { get; set; }

    public string SoispPerson { get; set; }
}
