/*
 * Maps a SevSubscribe row keyed by IsnSubscribe, holding KindDoc and IsnDoc as plain numbers along
 * with an unmapped Owner object.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISevSubscribe : IKeyedEntity
{
    long? KindDoc { get; set; }

    long? IsnDoc { get; set; }

    IKeyedEntity Owner { get; set; }

    long? IsnSubscribe { get; set; }
}

[Display(Name = "SevSubscribe_name", ResourceType = typeof(Resources))]
internal class SevSubscribe : KeyedEntity, ISevSubscribe
{
    [Display(Name = "SevSubscribe_KindDoc_name", ResourceType = typeof(Resources))]
    public long? KindDoc { get; set; }

    [Display(Name = "SevSubscribe_IsnDoc_name", ResourceType = typeof(Resources))]
    public long? IsnDoc { get; set; }

    /// <summary>
    /// EF Core ignores Owner, so loading a row leaves it null and setting it writes nothing. It is
    /// not linked to KindDoc or IsnDoc here.
    /// </summary>
    [NotMapped]
    public IKeyedEntity Owner { get; set; }

    [Display(Name = "SevSubscribe_IsnSubscribe_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnSubscribe { get; set; }
}
