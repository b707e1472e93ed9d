using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISharedDocSignFirstView : IKeyedEntity
{
}

public class SharedDocSignFirstView : KeyedEntity, ISharedDocSignFirstView
{
}
