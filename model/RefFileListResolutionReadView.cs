using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefFileListResolutionReadView : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? IsnRefFile { get; set; }
}

[PrimaryKey(nameof(IsnLclassif), nameof(IsnRefFile))]
internal class RefFileListResolutionReadView : KeyedEntity, IRefFileListResolutionReadView
{
    public long? IsnLclassif { get; set; }

    public long? IsnRefFile { get; set; }
}
