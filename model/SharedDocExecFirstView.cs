using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISharedDocExecFirstView : IKeyedEntity
{
}

internal class SharedDocExecFirstView : KeyedEntity, ISharedDocExecFirstView
{
}
