using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IBufChannel : IKeyedEntity
{
    IBufFolder BufFolder { get; set; }

    long? IsnFolder { get; set; }
}

internal class BufChannel : KeyedEntity, IBufChannel
{
    [ForeignKey(nameof(IsnFolder))]
    public BufFolder BufFolder { get; set; }

    IBufFolder IBufChannel.BufFolder { get => BufFolder; set => BufFolder = (BufFolder)value; }

    public long? IsnFolder { get; set; }
}
