using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ITempRc : IKeyedEntity
{
}

internal class TempRc : KeyedEntity, ITempRc
{
}
