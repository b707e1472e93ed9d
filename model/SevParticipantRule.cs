using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISevParticipantRule : IKeyedEntity
{
}

[Display(Name = "SevParticipantRule_name", ResourceType = typeof(Resources))]
internal class SevParticipantRule : KeyedEntity, ISevParticipantRule
{
}
