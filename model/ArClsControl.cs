using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IArClsControl : IKeyedEntity
{
}

internal class ArClsControl : KeyedEntity, IArClsControl
{
}
