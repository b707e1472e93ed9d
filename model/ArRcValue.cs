using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IArRcValue : IKeyedEntity
{
    long? IsnRc { get; set; }

    long? RcKind { get; set; }

    IDocRc DocRc { get; set; }
}

internal class ArRcValue : KeyedEntity, IArRcValue
{
    [Key]
    public long? IsnRc { get; set; }

    public long? RcKind { get; set; }

    [ForeignKey(nameof(IsnRc))]
    public DocRc DocRc { get; set; }

    IDocRc IArRcValue.DocRc { get => DocRc; set => DocRc = (DocRc)value; }
}
