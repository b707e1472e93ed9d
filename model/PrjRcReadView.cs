using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjRcReadView : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? IsnPrj { get; set; }
}

[PrimaryKey(nameof(IsnLclassif), nameof(IsnPrj))]
internal class PrjRcReadView : KeyedEntity, IPrjRcReadView
{
    public long? IsnLclassif { get; set; }

    public long? IsnPrj { get; set; }
}
