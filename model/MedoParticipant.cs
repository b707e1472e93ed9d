/*
 * Row model keyed by IsnOrganiz and exposed to other code through IMedoParticipant. The internal
 * class holds the key and the display-name attributes.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IMedoParticipant : IKeyedEntity
{
    long? IsnOrganiz { get; set; }

    string GateId { get; set; }

    long? GateOwner { get; set; }
}

[Display(Name = "MedoParticipant_name", ResourceType = typeof(Resources))]
internal class MedoParticipant : KeyedEntity, IMedoParticipant
{
    /// <summary>
    /// IsnOrganiz is the primary key, so at most one row exists per value. GateId and GateOwner are
    /// plain columns with no navigation.
    /// </summary>
    [Display(Name = "MedoParticipant_IsnOrganiz_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnOrganiz { get; set; }

    [Display(Name = "MedoParticipant_GateId_name", ResourceType = typeof(Resources))]
    public string GateId { get; set; }

    [Display(Name = "MedoParticipant_GateOwner_name", ResourceType = typeof(Resources))]
    public long? GateOwner { get; set; }
}
