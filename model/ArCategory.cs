using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IArCategory : IKeyedEntity
{
    long? IsnNode { get; set; }

    string Due { get; set; }

    long? IsnHighNode { get; set; }

    long? Weight { get; set; }

    IArCategory ParentNode { get; set; }

    ICollection<IArCategory> ChildNodes { get; set; }

    ISevAssociation SevAssociation { get; set; }
}

[Display(Name = "ArCategory_name", ResourceType = typeof(Resources))]
internal class ArCategory : KeyedEntity, IArCategory
{
    [Display(Name = "ArCategory_IsnNode_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnNode { get; set; }

    [Display(Name = "ArCategory_Due_name", ResourceType = typeof(Resources))]
    public string Due { get; set; }

    [Display(Name = "ArCategory_IsnHighNode_name", ResourceType = typeof(Resources))]
    public long? IsnHighNode { get; set; }

    [Display(Name = "ArCategory_Weight_name", ResourceType = typeof(Resources))]
    public long? Weight { get; set; }

    [ForeignKey(nameof(IsnHighNode))]
    public ArCategory ParentNode { get; set; }

    IArCategory IArCategory.ParentNode { get => ParentNode; set => ParentNode = (ArCategory)value; }

    [InverseProperty("ParentNode")]
    public List<ArCategory> ChildNodes { get; set; } = new();

    ICollection<IArCategory> IArCategory.ChildNodes { get => new CollectionAdapter<ArCategory, IArCategory>(ChildNodes); set => ChildNodes = value?.Cast<ArCategory>().ToList(); }

    [NotMapped]
    public ISevAssociation SevAssociation { get; set; }
}
