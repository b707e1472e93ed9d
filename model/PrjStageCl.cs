using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjStageCl : IKeyedEntity
{
}

internal class PrjStageCl : KeyedEntity, IPrjStageCl
{
}
