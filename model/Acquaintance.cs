using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IAcquaintance : IKeyedEntity
{
    long? IsnAcquaintance { get; set; }

    long? IsnDoc { get; set; }

    long? Ordernum { get; set; }

    IDocRc DocRc { get; set; }
}

[Display(Name = "Acquaintance_name", ResourceType = typeof(Resources))]
internal class Acquaintance : KeyedEntity, IAcquaintance
{
    [Display(Name = "Acquaintance_IsnAcquaintance_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnAcquaintance { get; set; }

    [Display(Name = "Acquaintance_IsnDoc_name", ResourceType = typeof(Resources))]
    public long? IsnDoc { get; set; }

    [Display(Name = "Acquaintance_Ordernum_name", ResourceType = typeof(Resources))]
    public long? Ordernum { get; set; }

    [ForeignKey(nameof(IsnDoc))]
    public DocRc DocRc { get; set; }

    IDocRc IAcquaintance.DocRc { get => DocRc; set => DocRc = (DocRc)value; }
}
