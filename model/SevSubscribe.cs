using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISevSubscribe : IKeyedEntity
{
}

internal class SevSubscribe : KeyedEntity, ISevSubscribe
{
}
