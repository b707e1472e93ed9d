using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IProtInfo : IKeyedEntity
{
}

internal class ProtInfo : KeyedEntity, IProtInfo
{
}
