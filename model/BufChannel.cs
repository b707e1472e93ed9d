using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IBufChannel : IKeyedEntity
{
    IBufFolder BufFolder { get; set; }

    long? IsnFolder { get; set; }
}

[Display(Name = "BufChannel_name", ResourceType = typeof(Resources))]
internal class BufChannel : KeyedEntity, IBufChannel
{
    [ForeignKey(nameof(IsnFolder))]
    public BufFolder BufFolder { get; set; }

    IBufFolder IBufChannel.BufFolder { get => BufFolder; set => BufFolder = (BufFolder)value; }

    [Display(Name = "BufChannel_IsnFolder_name", ResourceType = typeof(Resources))]
    public long? IsnFolder { get; set; }
}
