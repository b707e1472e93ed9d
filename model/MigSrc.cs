using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IMigSrc : IKeyedEntity
{
}

public class MigSrc : KeyedEntity, IMigSrc
{
}
