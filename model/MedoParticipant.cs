using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IMedoParticipant : IKeyedEntity
{
}

public class MedoParticipant : KeyedEntity, IMedoParticipant
{
}
