using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IInventory : IKeyedEntity
{
    long? KindDoc { get; set; }

    long? IsnDocRc { get; set; }

    IKeyedEntity Doc { get; set; }
}

internal class Inventory : KeyedEntity, IInventory
{
    public long? KindDoc { get; set; }

    public long? IsnDocRc { get; set; }

    [NotMapped]
    public IKeyedEntity Doc { get; set; }
}
