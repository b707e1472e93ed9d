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
}
