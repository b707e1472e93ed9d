using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjFolderItem : IKeyedEntity
{
    long? IsnPrj { get; set; }

    long? IsnPrjExec { get; set; }

    long? IsnPrjVisaSign { get; set; }

    long? IsnFolder { get; set; }

    long? GreenFlag { get; set; }

    long? IsnFolderItem { get; set; }
}

internal class PrjFolderItem : KeyedEntity, IPrjFolderItem
{
    public long? IsnPrj { get; set; }

    public long? IsnPrjExec { get; set; }

    public long? IsnPrjVisaSign { get; set; }

    public long? IsnFolder { get; set; }

    public long? GreenFlag { get; set; }

    public long? IsnFolderItem { get; set; }
}
