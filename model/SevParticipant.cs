/*
 * Maps a SevParticipant entity keyed by IsnLclassif. Its SevAssociation property is NotMapped, so
 * EF Core never saves or loads it, and it stays null until code sets it.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISevParticipant : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    ISevAssociation SevAssociation { get; set; }
}

[Display(Name = "SevParticipant_name", ResourceType = typeof(Resources))]
internal class SevParticipant : KeyedEntity, ISevParticipant
{
    [Display(Name = "SevParticipant_IsnLclassif_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnLclassif { get; set; }

    [NotMapped]
    public ISevAssociation SevAssociation { get; set; }
}
