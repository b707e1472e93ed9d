using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IArClsField : IKeyedEntity
{
}

internal class ArClsField : KeyedEntity, IArClsField
{
}
