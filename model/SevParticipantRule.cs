using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISevParticipantRule : IKeyedEntity
{
}

internal class SevParticipantRule : KeyedEntity, ISevParticipantRule
{
}
