/*
 * Declares a RepeatResult entity with no members of its own, so everything it carries comes from
 * KeyedEntity and IKeyedEntity.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRepeatResult : IKeyedEntity
{
}

[Display(Name = "RepeatResult_name", ResourceType = typeof(Resources))]
internal class RepeatResult : KeyedEntity, IRepeatResult
{
}
