/*
 * Maps an Inventory row keyed by IsnInventory with KindDoc, IsnDocRc and a Due string, plus a Doc
 * reference that is held in memory and never stored.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IInventory : IKeyedEntity
{
    long? KindDoc { get; set; }

    long? IsnDocRc { get; set; }

    IKeyedEntity Doc { get; set; }

    long? IsnInventory { get; set; }

    string Due { get; set; }
}

[Display(Name = "Inventory_name", ResourceType = typeof(Resources))]
internal class Inventory : KeyedEntity, IInventory
{
    [Display(Name = "Inventory_KindDoc_name", ResourceType = typeof(Resources))]
    public long? KindDoc { get; set; }

    [Display(Name = "Inventory_IsnDocRc_name", ResourceType = typeof(Resources))]
    public long? IsnDocRc { get; set; }

    /// <summary>
    /// NotMapped and typed only as IKeyedEntity, so EF Core never loads or saves it; nothing here
    /// ties it to IsnDocRc or KindDoc, and it holds whatever entity the calling code assigns.
    /// </summary>
    [NotMapped]
    public IKeyedEntity Doc { get; set; }

    /// <summary>
    /// [Key] makes IsnInventory the primary key even though it is declared after other columns;
    /// declaration order does not matter to EF Core.
    /// </summary>
    [Display(Name = "Inventory_IsnInventory_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnInventory { get; set; }

    [Display(Name = "Inventory_Due_name", ResourceType = typeof(Resources))]
    public string Due { get; set; }
}
