using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IMedoParticipant : IKeyedEntity
{
}

[Display(Name = "MedoParticipant_name", ResourceType = typeof(Resources))]
internal class MedoParticipant : KeyedEntity, IMedoParticipant
{
}
