/*
 * Maps a SendPackage row that belongs to a ReestrNew record and owns a list of PackItems, and
 * ISendPackage exposes both relations. IsnPackage is the key, and IsnReestr carries the foreign
 * key value for ReestrNew.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISendPackage : IKeyedEntity
{
    long? IsnPackage { get; set; }

    long? OrderNum { get; set; }

    long? IsnReestr { get; set; }

    ICollection<IPackItems> PackItems { get; set; }

    IReestrNew ReestrNew { get; set; }

    long? IsnAddress { get; set; }

    long? IsnCitizen { get; set; }

    string DueOrganiz { get; set; }
}

[Display(Name = "SendPackage_name", ResourceType = typeof(Resources))]
internal class SendPackage : KeyedEntity, ISendPackage
{
    [Display(Name = "SendPackage_IsnPackage_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnPackage { get; set; }

    [Display(Name = "SendPackage_OrderNum_name", ResourceType = typeof(Resources))]
    public long? OrderNum { get; set; }

    [Display(Name = "SendPackage_IsnReestr_name", ResourceType = typeof(Resources))]
    public long? IsnReestr { get; set; }

    /// <summary>
    /// The string must match the navigation property on PackItems that points back here, because EF
    /// Core pairs the two ends through it.
    /// </summary>
    [InverseProperty("SendPackage")]
    public List<PackItems> PackItems { get; set; } = new();

    /// <summary>
    /// Every get builds a new adapter over the list. The setter copies into a new List, so a null
    /// value leaves PackItems null rather than empty. An element that is not a PackItems throws
    /// InvalidCastException when ToList enumerates it.
    /// </summary>
    ICollection<IPackItems> ISendPackage.PackItems { get => new CollectionAdapter<PackItems, IPackItems>(PackItems); set => PackItems = value?.Cast<PackItems>().ToList(); }

    [ForeignKey(nameof(IsnReestr))]
    public ReestrNew ReestrNew { get; set; }

    /// <summary>
    /// A null value passes through the cast, but any other IReestrNew implementation throws
    /// InvalidCastException.
    /// </summary>
    IReestrNew ISendPackage.ReestrNew { get => ReestrNew; set => ReestrNew = (ReestrNew)value; }

    [Display(Name = "SendPackage_IsnAddress_name", ResourceType = typeof(Resources))]
    public long? IsnAddress { get; set; }

    [Display(Name = "SendPackage_IsnCitizen_name", ResourceType = typeof(Resources))]
    public long? IsnCitizen { get; set; }

    [Display(Name = "SendPackage_DueOrganiz_name", ResourceType = typeof(Resources))]
    public string DueOrganiz { get; set; }
}
