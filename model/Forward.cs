using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IForward : IKeyedEntity
{
}

internal class Forward : KeyedEntity, IForward
{
}
