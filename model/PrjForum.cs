using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjForum : IKeyedEntity
{
    long? IsnPrj { get; set; }
}

internal class PrjForum : KeyedEntity, IPrjForum
{
    public long? IsnPrj { get; set; }
}
