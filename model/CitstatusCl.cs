/*
 * Defines a self-referencing tree. Each node is keyed by IsnNode and points to its parent through
 * IsnHighNode, so ParentNode and ChildNodes are the two ends of one relation. Due, Weight, Layer,
 * IsNode, Deleted, Protected and ClassifName are stored as plain columns.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ICitstatusCl : IKeyedEntity
{
    long? IsnNode { get; set; }

    string Due { get; set; }

    long? IsnHighNode { get; set; }

    long? Weight { get; set; }

    ICitstatusCl ParentNode { get; set; }

    ICollection<ICitstatusCl> ChildNodes { get; set; }

    long? Layer { get; set; }

    long? IsNode { get; set; }

    long? Deleted { get; set; }

    long? Protected { get; set; }

    string ClassifName { get; set; }
}

[Display(Name = "CitstatusCl_name", ResourceType = typeof(Resources))]
internal class CitstatusCl : KeyedEntity, ICitstatusCl
{
    [Display(Name = "CitstatusCl_IsnNode_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnNode { get; set; }

    [Display(Name = "CitstatusCl_Due_name", ResourceType = typeof(Resources))]
    public string Due { get; set; }

    /// <summary>
    /// A node with IsnHighNode 5 is a child of the node whose IsnNode is 5; a null IsnHighNode
    /// means the node has no parent row.
    /// </summary>
    [Display(Name = "CitstatusCl_IsnHighNode_name", ResourceType = typeof(Resources))]
    public long? IsnHighNode { get; set; }

    [Display(Name = "CitstatusCl_Weight_name", ResourceType = typeof(Resources))]
    public long? Weight { get; set; }

    [ForeignKey(nameof(IsnHighNode))]
    public CitstatusCl ParentNode { get; set; }

    ICitstatusCl ICitstatusCl.ParentNode { get => ParentNode; set => ParentNode = (CitstatusCl)value; }

    /// <summary>
    /// InverseProperty pairs this list with ParentNode, so the ChildNodes of node 5 holds the
    /// tracked nodes whose IsnHighNode is 5.
    /// </summary>
    [InverseProperty("ParentNode")]
    public List<CitstatusCl> ChildNodes { get; set; } = new();

    /// <summary>
    /// Returns a live adapter over ChildNodes. The setter copies the items into a new list and
    /// casts each one to CitstatusCl.
    /// </summary>
    ICollection<ICitstatusCl> ICitstatusCl.ChildNodes { get => new CollectionAdapter<CitstatusCl, ICitstatusCl>(ChildNodes); set => ChildNodes = value?.Cast<CitstatusCl>().ToList(); }

    [Display(Name = "CitstatusCl_Layer_name", ResourceType = typeof(Resources))]
    public long? Layer { get; set; }

    [Display(Name = "CitstatusCl_IsNode_name", ResourceType = typeof(Resources))]
    public long? IsNode { get; set; }

    [Display(Name = "CitstatusCl_Deleted_name", ResourceType = typeof(Resources))]
    public long? Deleted { get; set; }

    [Display(Name = "CitstatusCl_Protected_name", ResourceType = typeof(Resources))]
    public long? Protected { get; set; }

    [Display(Name = "CitstatusCl_ClassifName_name", ResourceType = typeof(Resources))]
    public string ClassifName { get; set; }
}
