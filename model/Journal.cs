using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IJournal : IKeyedEntity
{
}

internal class Journal : KeyedEntity, IJournal
{
}
