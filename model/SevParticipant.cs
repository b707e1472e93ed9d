using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISevParticipant : IKeyedEntity
{
}

internal class SevParticipant : KeyedEntity, ISevParticipant
{
}
