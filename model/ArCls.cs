using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IArCls : IKeyedEntity
{
}

internal class ArCls : KeyedEntity, IArCls
{
}
