/*
 * Declares an entity with no columns of its own beyond what KeyedEntity provides, labelled through
 * its Resources key.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISharedDocSignFirstView : IKeyedEntity
{
}

[Display(Name = "SharedDocSignFirstView_name", ResourceType = typeof(Resources))]
internal class SharedDocSignFirstView : KeyedEntity, ISharedDocSignFirstView
{
}
