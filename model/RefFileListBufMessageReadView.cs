using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefFileListBufMessageReadView : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? IsnRefFile { get; set; }
}

[PrimaryKey(nameof(IsnLclassif), nameof(IsnRefFile))]
internal class RefFileListBufMessageReadView : KeyedEntity, IRefFileListBufMessageReadView
{
    public long? IsnLclassif { get; set; }

    public long? IsnRefFile { get; set; }
}
