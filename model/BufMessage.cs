using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IBufMessage : IKeyedEntity
{
    long? IsnFolder { get; set; }

    long? IsnMessage { get; set; }

    IBufFolder BufFolder { get; set; }
}

internal class BufMessage : KeyedEntity, IBufMessage
{
    public long? IsnFolder { get; set; }

    [Key]
    public long? IsnMessage { get; set; }

    [ForeignKey(nameof(IsnFolder))]
    public BufFolder BufFolder { get; set; }

    IBufFolder IBufMessage.BufFolder { get => BufFolder; set => BufFolder = (BufFolder)value; }
}
