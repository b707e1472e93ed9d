using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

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

internal class RefLetter : KeyedEntity, IRefLetter
{
    [Key]
    public long? IsnRefLetter { get; set; }

    public long? IsnDocInp { get; set; }

    public long? Ordernum { get; set; }

    [ForeignKey(nameof(IsnDocInp))]
    public DocRc DocRc { get; set; }

    IDocRc IRefLetter.DocRc { get => DocRc; set => DocRc = (DocRc)value; }

    public long? IsnCitizen { get; set; }

    [ForeignKey(nameof(IsnCitizen))]
    public Citizen Citizen { get; set; }

    ICitizen IRefLetter.Citizen { get => Citizen; set => Citizen = (Citizen)value; }

    public long? Needanswer { get; set; }

    public string TelNum { get; set; }
}
