using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPackItems : IKeyedEntity
{
    long? IsnPackitem { get; set; }

    long? OrderNum { get; set; }
}

internal class PackItems : KeyedEntity, IPackItems
{
    public long? IsnPackitem { get; set; }

    public long? OrderNum { get; set; }
}
