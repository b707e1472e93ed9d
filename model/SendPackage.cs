using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISendPackage : IKeyedEntity
{
    long? IsnPackage { get; set; }

    long? OrderNum { get; set; }

    long? IsnReestr { get; set; }

    IPackItems PackItems { get; set; }

    IReestrNew ReestrNew { get; set; }
}

internal class SendPackage : KeyedEntity, ISendPackage
{
    public long? IsnPackage { get; set; }

    public long? OrderNum { get; set; }

    public long? IsnReestr { get; set; }

    public PackItems PackItems { get; set; }

    IPackItems ISendPackage.PackItems { get => PackItems; set => PackItems = (PackItems)value; }

    [ForeignKey(nameof(IsnReestr))]
    public ReestrNew ReestrNew { get; set; }

    IReestrNew ISendPackage.ReestrNew { get => ReestrNew; set => ReestrNew = (ReestrNew)value; }
}
