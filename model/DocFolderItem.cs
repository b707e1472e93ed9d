using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDocFolderItem : IKeyedEntity
{
    long? AcceptForExec { get; set; }

    long? IsnFolderItem { get; set; }

    long? GreenFlag { get; set; }
}

[Display(Name = "DocFolderItem_name", ResourceType = typeof(Resources))]
internal class DocFolderItem : KeyedEntity, IDocFolderItem
{
    [Display(Name = "DocFolderItem_AcceptForExec_name", ResourceType = typeof(Resources))]
    public long? AcceptForExec { get; set; }

    [Display(Name = "DocFolderItem_IsnFolderItem_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnFolderItem { get; set; }

    [Display(Name = "DocFolderItem_GreenFlag_name", ResourceType = typeof(Resources))]
    public long? GreenFlag { get; set; }
}
