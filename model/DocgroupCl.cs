using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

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
}

internal class DocgroupCl : KeyedEntity, IDocgroupCl
{
    [Key]
    public long? IsnNode { get; set; }

    public string Due { get; set; }

    public long? IsnHighNode { get; set; }

    [ForeignKey(nameof(IsnHighNode))]
    public DocgroupCl ParentNode { get; set; }

    IDocgroupCl IDocgroupCl.ParentNode { get => ParentNode; set => ParentNode = (DocgroupCl)value; }

    public long? Weight { get; set; }

    public string ClassifName { get; set; }

    [InverseProperty("ParentNode")]
    public List<DocgroupCl> ChildNodes { get; set; } = new();

    ICollection<IDocgroupCl> IDocgroupCl.ChildNodes { get => new CollectionAdapter<DocgroupCl, IDocgroupCl>(ChildNodes); set => ChildNodes = value?.Cast<DocgroupCl>().ToList(); }

    public long? IsNode { get; set; }

    public long? RcType { get; set; }

    public long? RegDateProtected { get; set; }

    public string Shablon { get; set; }

    public string DocgroupIndex { get; set; }

    public long? CopyNumberFlag { get; set; }

    public long? IsCopycount { get; set; }

    public List<ShablonDetail> ShablonDetails { get; set; } = new();

    ICollection<IShablonDetail> IDocgroupCl.ShablonDetails { get => new CollectionAdapter<ShablonDetail, IShablonDetail>(ShablonDetails); set => ShablonDetails = value?.Cast<ShablonDetail>().ToList(); }

    public long? DocnumberFlag { get; set; }
}
