using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRepeatResult : IKeyedEntity
{
}

internal class RepeatResult : KeyedEntity, IRepeatResult
{
}
