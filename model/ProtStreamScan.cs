/*
 * Declares an empty stored entity and interface with only a localized display name; any columns
 * come from KeyedEntity.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IProtStreamScan : IKeyedEntity
{
}

[Display(Name = "ProtStreamScan_name", ResourceType = typeof(Resources))]
internal class ProtStreamScan : KeyedEntity, IProtStreamScan
{
}
