/*
 * Defines an entity keyed by IsnReestr that owns a list of SendPackage rows, paired through the
 * ReestrNew navigation on SendPackage, plus a plain IsnDelivery id.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IReestrNew : IKeyedEntity
{
    long? IsnDelivery { get; set; }

    long? IsnReestr { get; set; }

    ICollection<ISendPackage> SendPackages { get; set; }
}

[Display(Name = "ReestrNew_name", ResourceType = typeof(Resources))]
internal class ReestrNew : KeyedEntity, IReestrNew
{
    [Display(Name = "ReestrNew_IsnDelivery_name", ResourceType = typeof(Resources))]
    public long? IsnDelivery { get; set; }

    [Display(Name = "ReestrNew_IsnReestr_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnReestr { get; set; }

    [InverseProperty("ReestrNew")]
    public List<SendPackage> SendPackages { get; set; } = new();

    /// <summary>
    /// The getter passes the live list to a new CollectionAdapter on every call. The setter copies
    /// into a new list, so later changes to the passed collection are not seen. Null stores null,
    /// and any element that is not a SendPackage throws InvalidCastException.
    /// </summary>
    ICollection<ISendPackage> IReestrNew.SendPackages { get => new CollectionAdapter<SendPackage, ISendPackage>(SendPackages); set => SendPackages = value?.Cast<SendPackage>().ToList(); }
}
