using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDocRcReadView : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? IsnDoc { get; set; }
}

[PrimaryKey(nameof(IsnLclassif), nameof(IsnDoc))]
internal class DocRcReadView : KeyedEntity, IDocRcReadView
{
    public long? IsnLclassif { get; set; }

    public long? IsnDoc { get; set; }
}
