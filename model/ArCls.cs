using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IArCls : IKeyedEntity
{
}

public class ArCls : KeyedEntity, IArCls
{
}
