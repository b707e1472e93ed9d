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

    string DueAdresat { get; set; }

    IDepartment Adresat { get; set; }

    long? KindDoc { get; set; }

    DateTime? SendDate { get; set; }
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

    [Display(Name = "Acquaintance_DueAdresat_name", ResourceType = typeof(Resources))]
    public string DueAdresat { get; set; }

    [ForeignKey(nameof(DueAdresat))]
    public Department Adresat { get; set; }

    IDepartment IAcquaintance.Adresat { get => Adresat; set => Adresat = (Department)value; }

    [Display(Name = "Acquaintance_KindDoc_name", ResourceType = typeof(Resources))]
    public long? KindDoc { get; set; }

    [Display(Name = "Acquaintance_SendDate_name", ResourceType = typeof(Resources))]
    public DateTime? SendDate { get; set; }
}
