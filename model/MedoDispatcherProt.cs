using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IMedoDispatcherProt : IKeyedEntity
{
}

public class MedoDispatcherProt : KeyedEntity, IMedoDispatcherProt
{
}
