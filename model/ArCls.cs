using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IArCls : IKeyedEntity
{
    long? IsnLclassif { get; set; }
}

internal class ArCls : KeyedEntity, IArCls
{
    public long? IsnLclassif { get; set; }
}
