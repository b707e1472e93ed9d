using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISendPackage : IKeyedEntity
{
    long? IsnPackage { get; set; }

    long? OrderNum { get; set; }

    long? IsnReestr { get; set; }

    ICollection<IPackItems> PackItems { get; set; }

    IReestrNew ReestrNew { get; set; }

    long? IsnAddress { get; set; }
}

internal class SendPackage : KeyedEntity, ISendPackage
{
    [Key]
    public long? IsnPackage { get; set; }

    public long? OrderNum { get; set; }

    public long? IsnReestr { get; set; }

    [InverseProperty("SendPackage")]
    public List<PackItems> PackItems { get; set; } = new();

    ICollection<IPackItems> ISendPackage.PackItems { get => new CollectionAdapter<PackItems, IPackItems>(PackItems); set => PackItems = value?.Cast<PackItems>().ToList(); }

    [ForeignKey(nameof(IsnReestr))]
    public ReestrNew ReestrNew { get; set; }

    IReestrNew ISendPackage.ReestrNew { get => ReestrNew; set => ReestrNew = (ReestrNew)value; }

    public long? IsnAddress { get; set; }
}
