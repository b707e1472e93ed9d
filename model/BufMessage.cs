using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IBufMessage : IKeyedEntity
{
    long? IsnFolder { get; set; }

    long? IsnMessage { get; set; }

    IBufFolder BufFolder { get; set; }

    long? StatusMessage { get; set; }

    ICollection<IRefFile> RefFiles { get; set; }
}

[Display(Name = "BufMessage_name", ResourceType = typeof(Resources))]
internal class BufMessage : KeyedEntity, IBufMessage
{
    [Display(Name = "BufMessage_IsnFolder_name", ResourceType = typeof(Resources))]
    public long? IsnFolder { get; set; }

    [Display(Name = "BufMessage_IsnMessage_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnMessage { get; set; }

    [ForeignKey(nameof(IsnFolder))]
    public BufFolder BufFolder { get; set; }

    IBufFolder IBufMessage.BufFolder { get => BufFolder; set => BufFolder = (BufFolder)value; }

    [Display(Name = "BufMessage_StatusMessage_name", ResourceType = typeof(Resources))]
    public long? StatusMessage { get; set; }

    [ForeignKey("IsnObject")]
    public List<RefFile> RefFiles { get; set; } = new();

    ICollection<IRefFile> IBufMessage.RefFiles { get => new CollectionAdapter<RefFile, IRefFile>(RefFiles); set => RefFiles = value?.Cast<RefFile>().ToList(); }
}
