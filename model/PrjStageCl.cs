using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjStageCl : IKeyedEntity
{
}

public class PrjStageCl : KeyedEntity, IPrjStageCl
{
}
