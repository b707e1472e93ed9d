using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDocFolderItem : IKeyedEntity
{
    long? AcceptForExec { get; set; }

    long? IsnFolderItem { get; set; }

    long? GreenFlag { get; set; }
}

internal class DocFolderItem : KeyedEntity, IDocFolderItem
{
    public long? AcceptForExec { get; set; }

    public long? IsnFolderItem { get; set; }

    public long? GreenFlag { get; set; }
}
