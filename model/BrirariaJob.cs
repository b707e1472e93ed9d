using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IBrirariaJob : IKeyedEntity
{
}

internal class BrirariaJob : KeyedEntity, IBrirariaJob
{
}
