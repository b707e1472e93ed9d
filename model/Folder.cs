using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IFolder : IKeyedEntity
{
    long? IsnFolder { get; set; }

    CabinetFolderKind? FolderKind { get; set; }

    long? UserCount { get; set; }

    long IsnCabinet { get; set; }
}

internal class Folder : KeyedEntity, IFolder
{
    [Key]
    public long? IsnFolder { get; set; }

    public CabinetFolderKind? FolderKind { get; set; }

    public long? UserCount { get; set; }

    public long IsnCabinet { get; set; }
}
