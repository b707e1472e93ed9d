using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IAppHost : IKeyedEntity
{
}

internal class AppHost : KeyedEntity, IAppHost
{
}
