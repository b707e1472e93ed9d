using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRubricCl : IKeyedEntity
{
    long? IsnNode { get; set; }

    string Due { get; set; }

    long? IsnHighNode { get; set; }

    long? Weight { get; set; }

    IRubricCl ParentNode { get; set; }

    ICollection<IRubricCl> ChildNodes { get; set; }
}

internal class RubricCl : KeyedEntity, IRubricCl
{
    [Key]
    public long? IsnNode { get; set; }

    public string Due { get; set; }

    public long? IsnHighNode { get; set; }

    public long? Weight { get; set; }

    [ForeignKey(nameof(IsnHighNode))]
    public RubricCl ParentNode { get; set; }

    IRubricCl IRubricCl.ParentNode { get => ParentNode; set => ParentNode = (RubricCl)value; }

    [InverseProperty("ParentNode")]
    public List<RubricCl> ChildNodes { get; set; } = new();

    ICollection<IRubricCl> IRubricCl.ChildNodes { get => new CollectionAdapter<RubricCl, IRubricCl>(ChildNodes); set => ChildNodes = value?.Cast<RubricCl>().ToList(); }
}
