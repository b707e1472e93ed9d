/*
 * Defines a tree of document group nodes. Each node points to its parent through IsnHighNode, and
 * EF Core fills ChildNodes from the same relationship. Each node also owns lists of ShablonDetail,
 * DocDefaultValue and DocgroupClAddition rows, plus many settings stored as nullable longs and
 * strings. As in DocRc, the concrete List properties are what EF tracks; the IDocgroupCl interface
 * reaches them through CollectionAdapter getters and casting setters.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDocgroupCl : IKeyedEntity
{
    long? IsnNode { get; set; }

    string Due { get; set; }

    long? IsnHighNode { get; set; }

    IDocgroupCl ParentNode { get; set; }

    long? Weight { get; set; }

    string ClassifName { get; set; }

    ICollection<IDocgroupCl> ChildNodes { get; set; }

    long? IsNode { get; set; }

    long? RcType { get; set; }

    long? RegDateProtected { get; set; }

    string Shablon { get; set; }

    string DocgroupIndex { get; set; }

    long? CopyNumberFlag { get; set; }

    long? IsCopycount { get; set; }

    ICollection<IShablonDetail> ShablonDetails { get; set; }

    long? DocnumberFlag { get; set; }

    ISevAssociation SevAssociation { get; set; }

    long? Layer { get; set; }

    long? Deleted { get; set; }

    long? Protected { get; set; }

    AutoRegType? PrjAutoReg { get; set; }

    ICollection<IDocDefaultValue> DocDefaultValues { get; set; }

    long? ResProlongation { get; set; }

    long? InitiativeResolution { get; set; }

    long? AccessMode { get; set; }

    long? AccessModeFixed { get; set; }

    long? TestUniqFlag { get; set; }

    long? EDocument { get; set; }

    string PrjShablon { get; set; }

    long? PrjNumFlag { get; set; }

    long? ProtectDelPrjStatus { get; set; }

    long? PrjTestUniqFlag { get; set; }

    long? PrjIsnSgroup { get; set; }

    string ClfValue { get; set; }

    long? IsnFileCategory { get; set; }

    bool IsArchive { get; set; }

    ICollection<IDocgroupClAddition> DocgroupClAdditions { get; set; }
}

[Display(Name = "DocgroupCl_name", ResourceType = typeof(Resources))]
internal class DocgroupCl : KeyedEntity, IDocgroupCl
{
    /// <summary>
    /// Primary key. Child nodes store it in IsnHighNode, and DocgroupClAddition stores it in its
    /// own IsnNode.
    /// </summary>
    [Display(Name = "DocgroupCl_IsnNode_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnNode { get; set; }

    [Display(Name = "DocgroupCl_Due_name", ResourceType = typeof(Resources))]
    public string Due { get; set; }

    /// <summary>
    /// Null for a root node; otherwise the IsnNode of the parent. For example, a node with
    /// IsnHighNode 3 appears in node 3's ChildNodes when both are loaded.
    /// </summary>
    [Display(Name = "DocgroupCl_IsnHighNode_name", ResourceType = typeof(Resources))]
    public long? IsnHighNode { get; set; }

    /// <summary>
    /// Self-referencing link. The class does not check the chain, so a walk up through ParentNode
    /// depends on the stored data reaching a node whose IsnHighNode is null.
    /// </summary>
    [ForeignKey(nameof(IsnHighNode))]
    public DocgroupCl ParentNode { get; set; }

    /// <summary>
    /// The setter casts, so only a DocgroupCl or null may be assigned as parent through
    /// IDocgroupCl.
    /// </summary>
    IDocgroupCl IDocgroupCl.ParentNode { get => ParentNode; set => ParentNode = (DocgroupCl)value; }

    [Display(Name = "DocgroupCl_Weight_name", ResourceType = typeof(Resources))]
    public long? Weight { get; set; }

    [Display(Name = "DocgroupCl_ClassifName_name", ResourceType = typeof(Resources))]
    public string ClassifName { get; set; }

    /// <summary>
    /// Ties this list to ParentNode, so EF sees one parent-child relationship rather than two
    /// unrelated self references. Adding a node here and setting that node's ParentNode describe
    /// the same link.
    /// </summary>
    [InverseProperty("ParentNode")]
    public List<DocgroupCl> ChildNodes { get; set; } = new();

    /// <summary>
    /// The getter wraps ChildNodes in a new CollectionAdapter on each call. The setter copies
    /// through Cast and ToList, so null clears the list, and a child that is not a DocgroupCl
    /// throws InvalidCastException. The other collections in this class work the same way.
    /// </summary>
    ICollection<IDocgroupCl> IDocgroupCl.ChildNodes { get => new CollectionAdapter<DocgroupCl, IDocgroupCl>(ChildNodes); set => ChildNodes = value?.Cast<DocgroupCl>().ToList(); }

    [Display(Name = "DocgroupCl_IsNode_name", ResourceType = typeof(Resources))]
    public long? IsNode { get; set; }

    [Display(Name = "DocgroupCl_RcType_name", ResourceType = typeof(Resources))]
    public long? RcType { get; set; }

    [Display(Name = "DocgroupCl_RegDateProtected_name", ResourceType = typeof(Resources))]
    public long? RegDateProtected { get; set; }

    [Display(Name = "DocgroupCl_Shablon_name", ResourceType = typeof(Resources))]
    public string Shablon { get; set; }

    [Display(Name = "DocgroupCl_DocgroupIndex_name", ResourceType = typeof(Resources))]
    public string DocgroupIndex { get; set; }

    [Display(Name = "DocgroupCl_CopyNumberFlag_name", ResourceType = typeof(Resources))]
    public long? CopyNumberFlag { get; set; }

    [Display(Name = "DocgroupCl_IsCopycount_name", ResourceType = typeof(Resources))]
    public long? IsCopycount { get; set; }

    /// <summary>
    /// No attribute here names the key or the inverse navigation for this list.
    /// </summary>
    public List<ShablonDetail> ShablonDetails { get; set; } = new();

    ICollection<IShablonDetail> IDocgroupCl.ShablonDetails { get => new CollectionAdapter<ShablonDetail, IShablonDetail>(ShablonDetails); set => ShablonDetails = value?.Cast<ShablonDetail>().ToList(); }

    [Display(Name = "DocgroupCl_DocnumberFlag_name", ResourceType = typeof(Resources))]
    public long? DocnumberFlag { get; set; }

    /// <summary>
    /// Not persisted: EF ignores it, so it is null after a load unless code sets it.
    /// </summary>
    [NotMapped]
    public ISevAssociation SevAssociation { get; set; }

    [Display(Name = "DocgroupCl_Layer_name", ResourceType = typeof(Resources))]
    public long? Layer { get; set; }

    [Display(Name = "DocgroupCl_Deleted_name", ResourceType = typeof(Resources))]
    public long? Deleted { get; set; }

    [Display(Name = "DocgroupCl_Protected_name", ResourceType = typeof(Resources))]
    public long? Protected { get; set; }

    /// <summary>
    /// Nullable enum, so a node may have no PrjAutoReg value.
    /// </summary>
    [Display(Name = "DocgroupCl_PrjAutoReg_name", ResourceType = typeof(Resources))]
    public AutoRegType? PrjAutoReg { get; set; }

    /// <summary>
    /// Names IsnDocgroup on DocDefaultValue as the foreign key, so each default value row holds its
    /// node's IsnNode there.
    /// </summary>
    [ForeignKey("IsnDocgroup")]
    public List<DocDefaultValue> DocDefaultValues { get; set; } = new();

    ICollection<IDocDefaultValue> IDocgroupCl.DocDefaultValues { get => new CollectionAdapter<DocDefaultValue, IDocDefaultValue>(DocDefaultValues); set => DocDefaultValues = value?.Cast<DocDefaultValue>().ToList(); }

    [Display(Name = "DocgroupCl_ResProlongation_name", ResourceType = typeof(Resources))]
    public long? ResProlongation { get; set; }

    [Display(Name = "DocgroupCl_InitiativeResolution_name", ResourceType = typeof(Resources))]
    public long? InitiativeResolution { get; set; }

    [Display(Name = "DocgroupCl_AccessMode_name", ResourceType = typeof(Resources))]
    public long? AccessMode { get; set; }

    [Display(Name = "DocgroupCl_AccessModeFixed_name", ResourceType = typeof(Resources))]
    public long? AccessModeFixed { get; set; }

    [Display(Name = "DocgroupCl_TestUniqFlag_name", ResourceType = typeof(Resources))]
    public long? TestUniqFlag { get; set; }

    [Display(Name = "DocgroupCl_EDocument_name", ResourceType = typeof(Resources))]
    public long? EDocument { get; set; }

    [Display(Name = "DocgroupCl_PrjShablon_name", ResourceType = typeof(Resources))]
    public string PrjShablon { get; set; }

    [Display(Name = "DocgroupCl_PrjNumFlag_name", ResourceType = typeof(Resources))]
    public long? PrjNumFlag { get; set; }

    [Display(Name = "DocgroupCl_ProtectDelPrjStatus_name", ResourceType = typeof(Resources))]
    public long? ProtectDelPrjStatus { get; set; }

    [Display(Name = "DocgroupCl_PrjTestUniqFlag_name", ResourceType = typeof(Resources))]
    public long? PrjTestUniqFlag { get; set; }

    [Display(Name = "DocgroupCl_PrjIsnSgroup_name", ResourceType = typeof(Resources))]
    public long? PrjIsnSgroup { get; set; }

    [Display(Name = "DocgroupCl_ClfValue_name", ResourceType = typeof(Resources))]
    public string ClfValue { get; set; }

    [Display(Name = "DocgroupCl_IsnFileCategory_name", ResourceType = typeof(Resources))]
    public long? IsnFileCategory { get; set; }

    /// <summary>
    /// The only non-nullable flag on this class. An unset IsArchive is false, never null.
    /// </summary>
    [Display(Name = "DocgroupCl_IsArchive_name", ResourceType = typeof(Resources))]
    public bool IsArchive { get; set; }

    /// <summary>
    /// Pairs with the DocgroupCl navigation on DocgroupClAddition, whose foreign key is IsnNode. An
    /// addition with IsnNode 4 therefore lists under the node whose IsnNode is 4.
    /// </summary>
    [InverseProperty("DocgroupCl")]
    public List<DocgroupClAddition> DocgroupClAdditions { get; set; } = new();

    ICollection<IDocgroupClAddition> IDocgroupCl.DocgroupClAdditions { get => new CollectionAdapter<DocgroupClAddition, IDocgroupClAddition>(DocgroupClAdditions); set => DocgroupClAdditions = value?.Cast<DocgroupClAddition>().ToList(); }
}
