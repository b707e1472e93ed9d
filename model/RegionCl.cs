/*
 * Describes one node of the RegionCl tree as a mapped entity behind a public interface. Nodes form
 * a hierarchy through IsnHighNode: ParentNode is loaded by that key, and ChildNodes gathers every
 * node whose ParentNode points back here. For example, a node with IsnHighNode 2 appears in node
 * 2's ChildNodes. Interface members cast to the concrete types or wrap the concrete list, and
 * SevAssociation is kept only in memory.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRegionCl : IKeyedEntity
{
    long? IsnNode { get; set; }

    string Due { get; set; }

    string FullPath { get; set; }

    string ClassifName { get; set; }

    long? IsnHighNode { get; set; }

    long? Weight { get; set; }

    IRegionCl ParentNode { get; set; }

    ICollection<IRegionCl> ChildNodes { get; set; }

    ISevAssociation SevAssociation { get; set; }

    long? Layer { get; set; }

    long? IsNode { get; set; }

    long? Deleted { get; set; }

    long? Protected { get; set; }
}

[Display(Name = "RegionCl_name", ResourceType = typeof(Resources))]
internal class RegionCl : KeyedEntity, IRegionCl
{
    [Display(Name = "RegionCl_IsnNode_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnNode { get; set; }

    [Display(Name = "RegionCl_Due_name", ResourceType = typeof(Resources))]
    public string Due { get; set; }

    [Display(Name = "RegionCl_FullPath_name", ResourceType = typeof(Resources))]
    public string FullPath { get; set; }

    [Display(Name = "RegionCl_ClassifName_name", ResourceType = typeof(Resources))]
    public string ClassifName { get; set; }

    [Display(Name = "RegionCl_IsnHighNode_name", ResourceType = typeof(Resources))]
    public long? IsnHighNode { get; set; }

    [Display(Name = "RegionCl_Weight_name", ResourceType = typeof(Resources))]
    public long? Weight { get; set; }

    [ForeignKey(nameof(IsnHighNode))]
    public RegionCl ParentNode { get; set; }

    IRegionCl IRegionCl.ParentNode { get => ParentNode; set => ParentNode = (RegionCl)value; }

    [InverseProperty("ParentNode")]
    public List<RegionCl> ChildNodes { get; set; } = new();

    /// <summary>
    /// Each read builds a new CollectionAdapter over the same ChildNodes list. A write copies the
    /// given items into a new list and throws InvalidCastException during the copy if any item is
    /// not a RegionCl. A null write leaves ChildNodes null, replacing the empty list set at
    /// construction.
    /// </summary>
    ICollection<IRegionCl> IRegionCl.ChildNodes { get => new CollectionAdapter<RegionCl, IRegionCl>(ChildNodes); set => ChildNodes = value?.Cast<RegionCl>().ToList(); }

    /// <summary>
    /// This member is not stored in a column, so it is null after loading until something assigns
    /// it.
    /// </summary>
    [NotMapped]
    public ISevAssociation SevAssociation { get; set; }

    [Display(Name = "RegionCl_Layer_name", ResourceType = typeof(Resources))]
    public long? Layer { get; set; }

    [Display(Name = "RegionCl_IsNode_name", ResourceType = typeof(Resources))]
    public long? IsNode { get; set; }

    [Display(Name = "RegionCl_Deleted_name", ResourceType = typeof(Resources))]
    public long? Deleted { get; set; }

    [Display(Name = "RegionCl_Protected_name", ResourceType = typeof(Resources))]
    public long? Protected { get; set; }
}
