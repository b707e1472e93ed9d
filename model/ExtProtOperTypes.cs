/*
 * A keyed entity with no members of its own; callers see only the public interface, while the
 * internal class adds the localized display name.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IExtProtOperTypes : IKeyedEntity
{
}

[Display(Name = "ExtProtOperTypes_name", ResourceType = typeof(Resources))]
internal class ExtProtOperTypes : KeyedEntity, IExtProtOperTypes
{
}
