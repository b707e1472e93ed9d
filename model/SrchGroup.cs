using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISrchGroup : IKeyedEntity
{
    long? IsnGroup { get; set; }

    long? Weight { get; set; }

    ICollection<ISrchGroupItem> SrchGroupItems { get; set; }
}

internal class SrchGroup : KeyedEntity, ISrchGroup
{
    [Key]
    public long? IsnGroup { get; set; }

    public long? Weight { get; set; }

    [InverseProperty("SrchGroup")]
    public List<SrchGroupItem> SrchGroupItems { get; set; } = new();

    ICollection<ISrchGroupItem> ISrchGroup.SrchGroupItems { get => new CollectionAdapter<SrchGroupItem, ISrchGroupItem>(SrchGroupItems); set => SrchGroupItems = value?.Cast<SrchGroupItem>().ToList(); }
}
