using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IReestrtypeCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? Weight { get; set; }
}

internal class ReestrtypeCl : KeyedEntity, IReestrtypeCl
{
    public long? IsnLclassif { get; set; }

    public long? Weight { get; set; }
}
