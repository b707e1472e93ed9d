using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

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
}

internal class RegionCl : KeyedEntity, IRegionCl
{
    [Key]
    public long? IsnNode { get; set; }

    public string Due { get; set; }

    public string FullPath { get; set; }

    public string ClassifName { get; set; }

    public long? IsnHighNode { get; set; }

    public long? Weight { get; set; }

    [ForeignKey(nameof(IsnHighNode))]
    public RegionCl ParentNode { get; set; }

    IRegionCl IRegionCl.ParentNode { get => ParentNode; set => ParentNode = (RegionCl)value; }

    [InverseProperty("ParentNode")]
    public List<RegionCl> ChildNodes { get; set; } = new();

    ICollection<IRegionCl> IRegionCl.ChildNodes { get => new CollectionAdapter<RegionCl, IRegionCl>(ChildNodes); set => ChildNodes = value?.Cast<RegionCl>().ToList(); }
}
