using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IArClsControl : IKeyedEntity
{
    long? IsnControl { get; set; }
}

internal class ArClsControl : KeyedEntity, IArClsControl
{
    public long? IsnControl { get; set; }
}
