using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IProtName : IKeyedEntity
{
}

public class ProtName : KeyedEntity, IProtName
{
}
