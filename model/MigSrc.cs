using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IMigSrc : IKeyedEntity
{
}

internal class MigSrc : KeyedEntity, IMigSrc
{
}
