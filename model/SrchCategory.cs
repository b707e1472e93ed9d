using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISrchCategory : IKeyedEntity
{
    long? IsnNode { get; set; }

    long? IsnHighNode { get; set; }

    long? Weight { get; set; }

    ISrchCategory ParentNode { get; set; }

    ICollection<ISrchCategory> ChildNodes { get; set; }
}

internal class SrchCategory : KeyedEntity, ISrchCategory
{
    [Key]
    public long? IsnNode { get; set; }

    public long? IsnHighNode { get; set; }

    public long? Weight { get; set; }

    [ForeignKey(nameof(IsnHighNode))]
    public SrchCategory ParentNode { get; set; }

    ISrchCategory ISrchCategory.ParentNode { get => ParentNode; set => ParentNode = (SrchCategory)value; }

    [InverseProperty("ParentNode")]
    public List<SrchCategory> ChildNodes { get; set; } = new();

    ICollection<ISrchCategory> ISrchCategory.ChildNodes { get => new CollectionAdapter<SrchCategory, ISrchCategory>(ChildNodes); set => ChildNodes = value?.Cast<SrchCategory>().ToList(); }
}
