using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IFileCategoryCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? Weight { get; set; }
}

internal class FileCategoryCl : KeyedEntity, IFileCategoryCl
{
    public long? IsnLclassif { get; set; }

    public long? Weight { get; set; }
}
