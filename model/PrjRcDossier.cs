/*
 * Defines an empty entity and interface that carry only the base keyed-entity contract and a
 * resource-backed display name.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjRcDossier : IKeyedEntity
{
}

[Display(Name = "PrjRcDossier_name", ResourceType = typeof(Resources))]
internal class PrjRcDossier : KeyedEntity, IPrjRcDossier
{
}
