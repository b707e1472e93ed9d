using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISharedDocSignFirstView : IKeyedEntity
{
}

internal class SharedDocSignFirstView : KeyedEntity, ISharedDocSignFirstView
{
}
