using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IArRcValue : IKeyedEntity
{
    long? IsnRc { get; set; }

    long? RcKind { get; set; }

    IDocRc DocRc { get; set; }
}

[Display(Name = "ArRcValue_name", ResourceType = typeof(Resources))]
internal class ArRcValue : KeyedEntity, IArRcValue
{
    [Display(Name = "ArRcValue_IsnRc_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnRc { get; set; }

    [Display(Name = "ArRcValue_RcKind_name", ResourceType = typeof(Resources))]
    public long? RcKind { get; set; }

    [ForeignKey(nameof(IsnRc))]
    public DocRc DocRc { get; set; }

    IDocRc IArRcValue.DocRc { get => DocRc; set => DocRc = (DocRc)value; }
}
