using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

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

internal class RefVisa : KeyedEntity, IRefVisa
{
    [Key]
    public long? IsnRefVisa { get; set; }

    public long? IsnDocOut { get; set; }

    public long? Ordernum { get; set; }

    [ForeignKey(nameof(IsnDocOut))]
    public DocRc DocRc { get; set; }

    IDocRc IRefVisa.DocRc { get => DocRc; set => DocRc = (DocRc)value; }

    public string DuePerson { get; set; }

    [ForeignKey(nameof(DuePerson))]
    public Department Person { get; set; }

    IDepartment IRefVisa.Person { get => Person; set => Person = (Department)value; }

    public DateTime? VisaDate { get; set; }

    public string Note { get; set; }
}
