using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjDefaultValue : IKeyedEntity
{
}

internal class PrjDefaultValue : KeyedEntity, IPrjDefaultValue
{
}
