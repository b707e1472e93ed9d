using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISharedDocExecFirstView : IKeyedEntity
{
}

public class SharedDocExecFirstView : KeyedEntity, ISharedDocExecFirstView
{
}
