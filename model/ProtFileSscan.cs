/*
 * Declares a stored entity type and its interface with no columns beyond what KeyedEntity
 * supplies, plus a localized display name.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IProtFileSscan : IKeyedEntity
{
}

[Display(Name = "ProtFileSscan_name", ResourceType = typeof(Resources))]
internal class ProtFileSscan : KeyedEntity, IProtFileSscan
{
}
