/*
 * Marker entity with no columns of its own: anything it stores comes from KeyedEntity, and its
 * interface adds nothing to IKeyedEntity.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IMigSrc : IKeyedEntity
{
}

[Display(Name = "MigSrc_name", ResourceType = typeof(Resources))]
internal class MigSrc : KeyedEntity, IMigSrc
{
}
