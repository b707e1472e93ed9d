/*
 * Maps an entity with a single own column, IsnSevParticipantRule, which is its primary key. The
 * interface exposes that key to code outside the assembly.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISevParticipantRule : IKeyedEntity
{
    long? IsnSevParticipantRule { get; set; }
}

[Display(Name = "SevParticipantRule_name", ResourceType = typeof(Resources))]
internal class SevParticipantRule : KeyedEntity, ISevParticipantRule
{
    [Display(Name = "SevParticipantRule_IsnSevParticipantRule_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnSevParticipantRule { get; set; }
}
