using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ICabinet : IKeyedEntity
{
}

internal class Cabinet : KeyedEntity, ICabinet
{
}
