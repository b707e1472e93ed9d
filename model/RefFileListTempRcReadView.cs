using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefFileListTempRcReadView : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? IsnRefFile { get; set; }
}

[PrimaryKey(nameof(IsnLclassif), nameof(IsnRefFile))]
internal class RefFileListTempRcReadView : KeyedEntity, IRefFileListTempRcReadView
{
    public long? IsnLclassif { get; set; }

    public long? IsnRefFile { get; set; }
}
