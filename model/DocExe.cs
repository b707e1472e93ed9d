using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDocExe : IKeyedEntity
{
    long? IsnDoc { get; set; }

    long? IsnDocExe { get; set; }

    long? Ordernum { get; set; }

    IDocRc DocRc { get; set; }
}

internal class DocExe : KeyedEntity, IDocExe
{
    public long? IsnDoc { get; set; }

    [Key]
    public long? IsnDocExe { get; set; }

    public long? Ordernum { get; set; }

    [ForeignKey(nameof(IsnDoc))]
    public DocRc DocRc { get; set; }

    IDocRc IDocExe.DocRc { get => DocRc; set => DocRc = (DocRc)value; }
}
