/*
 * Maps a tree of SrchCategory nodes. Each row's IsnHighNode holds the IsnNode of its parent, and
 * EF Core links ParentNode and ChildNodes as the two ends of that one self-reference.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISrchCategory : IKeyedEntity
{
    long? IsnNode { get; set; }

    long? IsnHighNode { get; set; }

    long? Weight { get; set; }

    ISrchCategory ParentNode { get; set; }

    ICollection<ISrchCategory> ChildNodes { get; set; }
}

[Display(Name = "SrchCategory_name", ResourceType = typeof(Resources))]
internal class SrchCategory : KeyedEntity, ISrchCategory
{
    [Display(Name = "SrchCategory_IsnNode_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnNode { get; set; }

    [Display(Name = "SrchCategory_IsnHighNode_name", ResourceType = typeof(Resources))]
    public long? IsnHighNode { get; set; }

    [Display(Name = "SrchCategory_Weight_name", ResourceType = typeof(Resources))]
    public long? Weight { get; set; }

    /// <summary>
    /// A null IsnHighNode means the node has no parent. For example, if node 5 holds IsnHighNode 2,
    /// loading both puts node 5 in node 2's ChildNodes and node 2 in node 5's ParentNode.
    /// </summary>
    [ForeignKey(nameof(IsnHighNode))]
    public SrchCategory ParentNode { get; set; }

    ISrchCategory ISrchCategory.ParentNode { get => ParentNode; set => ParentNode = (SrchCategory)value; }

    [InverseProperty("ParentNode")]
    public List<SrchCategory> ChildNodes { get; set; } = new();

    /// <summary>
    /// The setter copies into a new list. A null value leaves ChildNodes null, and an element that
    /// is not a SrchCategory throws InvalidCastException.
    /// </summary>
    ICollection<ISrchCategory> ISrchCategory.ChildNodes { get => new CollectionAdapter<SrchCategory, ISrchCategory>(ChildNodes); set => ChildNodes = value?.Cast<SrchCategory>().ToList(); }
}
