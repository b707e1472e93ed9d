using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefCorresp : IKeyedEntity
{
    long? IsnRefCorresp { get; set; }

    long? CorrespKind { get; set; }

    long? IsnDocInp { get; set; }

    long? Ordernum { get; set; }

    IDocRc DocRc { get; set; }

    long? IsnContact { get; set; }

    IContact Contact { get; set; }

    string CorrespNum { get; set; }

    DateTime? CorrespDate { get; set; }

    string CorrespSign { get; set; }

    string TelNum { get; set; }

    string Annotat { get; set; }

    string DocName { get; set; }

    string Consists { get; set; }

    string Note { get; set; }
}

internal class RefCorresp : KeyedEntity, IRefCorresp
{
    [Key]
    public long? IsnRefCorresp { get; set; }

    public long? CorrespKind { get; set; }

    public long? IsnDocInp { get; set; }

    public long? Ordernum { get; set; }

    [ForeignKey(nameof(IsnDocInp))]
    public DocRc DocRc { get; set; }

    IDocRc IRefCorresp.DocRc { get => DocRc; set => DocRc = (DocRc)value; }

    public long? IsnContact { get; set; }

    [ForeignKey(nameof(IsnContact))]
    public Contact Contact { get; set; }

    IContact IRefCorresp.Contact { get => Contact; set => Contact = (Contact)value; }

    public string CorrespNum { get; set; }

    public DateTime? CorrespDate { get; set; }

    public string CorrespSign { get; set; }

    public string TelNum { get; set; }

    public string Annotat { get; set; }

    public string DocName { get; set; }

    public string Consists { get; set; }

    public string Note { get; set; }
}
