using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjFolderItem : IKeyedEntity
{
    long? IsnPrj { get; set; }
}

internal class PrjFolderItem : KeyedEntity, IPrjFolderItem
{
    public long? IsnPrj { get; set; }
}
