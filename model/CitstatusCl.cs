using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ICitstatusCl : IKeyedEntity
{
    long? IsnNode { get; set; }

    string Due { get; set; }

    long? IsnHighNode { get; set; }

    long? Weight { get; set; }

    ICitstatusCl ParentNode { get; set; }

    ICollection<ICitstatusCl> ChildNodes { get; set; }
}

internal class CitstatusCl : KeyedEntity, ICitstatusCl
{
    [Key]
    public long? IsnNode { get; set; }

    public string Due { get; set; }

    public long? IsnHighNode { get; set; }

    public long? Weight { get; set; }

    [ForeignKey(nameof(IsnHighNode))]
    public CitstatusCl ParentNode { get; set; }

    ICitstatusCl ICitstatusCl.ParentNode { get => ParentNode; set => ParentNode = (CitstatusCl)value; }

    [InverseProperty("ParentNode")]
    public List<CitstatusCl> ChildNodes { get; set; } = new();

    ICollection<ICitstatusCl> ICitstatusCl.ChildNodes { get => new CollectionAdapter<CitstatusCl, ICitstatusCl>(ChildNodes); set => ChildNodes = value?.Cast<CitstatusCl>().ToList(); }
}
