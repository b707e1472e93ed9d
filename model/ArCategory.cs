using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IArCategory : IKeyedEntity
{
    long? IsnNode { get; set; }

    string Due { get; set; }

    long? IsnHighNode { get; set; }

    long? Weight { get; set; }

    IArCategory ParentNode { get; set; }

    ICollection<IArCategory> ChildNodes { get; set; }
}

internal class ArCategory : KeyedEntity, IArCategory
{
    [Key]
    public long? IsnNode { get; set; }

    public string Due { get; set; }

    public long? IsnHighNode { get; set; }

    public long? Weight { get; set; }

    [ForeignKey(nameof(IsnHighNode))]
    public ArCategory ParentNode { get; set; }

    IArCategory IArCategory.ParentNode { get => ParentNode; set => ParentNode = (ArCategory)value; }

    [InverseProperty("ParentNode")]
    public List<ArCategory> ChildNodes { get; set; } = new();

    ICollection<IArCategory> IArCategory.ChildNodes { get => new CollectionAdapter<ArCategory, IArCategory>(ChildNodes); set => ChildNodes = value?.Cast<ArCategory>().ToList(); }
}
