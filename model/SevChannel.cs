/*
 * Maps a SevChannel entity keyed by IsnLclassif, plus a SevAssociation that EF Core ignores
 * because it is NotMapped, so it holds only what code assigns.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISevChannel : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    ISevAssociation SevAssociation { get; set; }
}

[Display(Name = "SevChannel_name", ResourceType = typeof(Resources))]
internal class SevChannel : KeyedEntity, ISevChannel
{
    [Display(Name = "SevChannel_IsnLclassif_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnLclassif { get; set; }

    [NotMapped]
    public ISevAssociation SevAssociation { get; set; }
}
