using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IListItems : IKeyedEntity
{
    long? IsnList { get; set; }

    long? Weight { get; set; }
}

internal class ListItems : KeyedEntity, IListItems
{
    public long? IsnList { get; set; }

    public long? Weight { get; set; }
}
