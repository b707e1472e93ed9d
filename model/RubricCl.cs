/*
 * Maps one node of the RubricCl tree, keyed by IsnNode, with a RubricCode, a name and numeric
 * flags. Nodes link to a parent through IsnHighNode and gather their children in ChildNodes, the
 * inverse of ParentNode. For example, a node with IsnHighNode 4 shows up in node 4's ChildNodes.
 * SevAssociation and ClassifItemTags are held only in memory.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRubricCl : IKeyedEntity
{
    long? IsnNode { get; set; }

    string Due { get; set; }

    long? IsnHighNode { get; set; }

    long? Weight { get; set; }

    IRubricCl ParentNode { get; set; }

    ICollection<IRubricCl> ChildNodes { get; set; }

    long? Deleted { get; set; }

    ISevAssociation SevAssociation { get; set; }

    long? Layer { get; set; }

    long? IsNode { get; set; }

    long? Protected { get; set; }

    string ClassifName { get; set; }

    ICollection<IClassifItemTag> ClassifItemTags { get; set; }

    string RubricCode { get; set; }
}

[Display(Name = "RubricCl_name", ResourceType = typeof(Resources))]
internal class RubricCl : KeyedEntity, IRubricCl
{
    [Display(Name = "RubricCl_IsnNode_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnNode { get; set; }

    [Display(Name = "RubricCl_Due_name", ResourceType = typeof(Resources))]
    public string Due { get; set; }

    [Display(Name = "RubricCl_IsnHighNode_name", ResourceType = typeof(Resources))]
    public long? IsnHighNode { get; set; }

    [Display(Name = "RubricCl_Weight_name", ResourceType = typeof(Resources))]
    public long? Weight { get; set; }

    [ForeignKey(nameof(IsnHighNode))]
    public RubricCl ParentNode { get; set; }

    /// <summary>
    /// Setting an IRubricCl that is not a RubricCl throws InvalidCastException, and null clears the
    /// parent link.
    /// </summary>
    IRubricCl IRubricCl.ParentNode { get => ParentNode; set => ParentNode = (RubricCl)value; }

    [InverseProperty("ParentNode")]
    public List<RubricCl> ChildNodes { get; set; } = new();

    /// <summary>
    /// Each read builds a new adapter over ChildNodes. A write copies the items into a new list and
    /// throws InvalidCastException for any item that is not a RubricCl. A null write leaves
    /// ChildNodes null.
    /// </summary>
    ICollection<IRubricCl> IRubricCl.ChildNodes { get => new CollectionAdapter<RubricCl, IRubricCl>(ChildNodes); set => ChildNodes = value?.Cast<RubricCl>().ToList(); }

    [Display(Name = "RubricCl_Deleted_name", ResourceType = typeof(Resources))]
    public long? Deleted { get; set; }

    [NotMapped]
    public ISevAssociation SevAssociation { get; set; }

    [Display(Name = "RubricCl_Layer_name", ResourceType = typeof(Resources))]
    public long? Layer { get; set; }

    [Display(Name = "RubricCl_IsNode_name", ResourceType = typeof(Resources))]
    public long? IsNode { get; set; }

    [Display(Name = "RubricCl_Protected_name", ResourceType = typeof(Resources))]
    public long? Protected { get; set; }

    [Display(Name = "RubricCl_ClassifName_name", ResourceType = typeof(Resources))]
    public string ClassifName { get; set; }

    /// <summary>
    /// This collection is not mapped. Unlike the mapped ChildNodes, it is typed by the interface
    /// and returned directly without an adapter, and it starts as an empty list.
    /// </summary>
    [NotMapped]
    public ICollection<IClassifItemTag> ClassifItemTags { get; set; } = new List<IClassifItemTag>();

    [Display(Name = "RubricCl_RubricCode_name", ResourceType = typeof(Resources))]
    public string RubricCode { get; set; }
}
