/*
 * Row model keyed by IsnPackitem, with an OrderNum column and an IsnPackage column that EF Core
 * uses to load the related SendPackage. The interface exposes that navigation as ISendPackage.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPackItems : IKeyedEntity
{
    long? IsnPackitem { get; set; }

    long? OrderNum { get; set; }

    long? IsnPackage { get; set; }

    ISendPackage SendPackage { get; set; }

    long? IsnRefSend { get; set; }
}

[Display(Name = "PackItems_name", ResourceType = typeof(Resources))]
internal class PackItems : KeyedEntity, IPackItems
{
    [Display(Name = "PackItems_IsnPackitem_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnPackitem { get; set; }

    [Display(Name = "PackItems_OrderNum_name", ResourceType = typeof(Resources))]
    public long? OrderNum { get; set; }

    [Display(Name = "PackItems_IsnPackage_name", ResourceType = typeof(Resources))]
    public long? IsnPackage { get; set; }

    /// <summary>
    /// IsnPackage must match a SendPackage key for the navigation to load. The interface setter
    /// casts to SendPackage, so other implementations throw InvalidCastException and null clears
    /// the link.
    /// </summary>
    [ForeignKey(nameof(IsnPackage))]
    public SendPackage SendPackage { get; set; }

    ISendPackage IPackItems.SendPackage { get => SendPackage; set => SendPackage = (SendPackage)value; }

    [Display(Name = "PackItems_IsnRefSend_name", ResourceType = typeof(Resources))]
    public long? IsnRefSend { get; set; }
}
