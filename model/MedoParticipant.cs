using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IMedoParticipant : IKeyedEntity
{
}

internal class MedoParticipant : KeyedEntity, IMedoParticipant
{
}
