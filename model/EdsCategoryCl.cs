using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IEdsCategoryCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }
}

internal class EdsCategoryCl : KeyedEntity, IEdsCategoryCl
{
    public long? IsnLclassif { get; set; }
}
