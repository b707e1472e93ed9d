using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserLists : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? IsnList { get; set; }

    ICollection<IListItems> ListItems { get; set; }

    long? RefIsnList { get; set; }

    string Name { get; set; }

    long ClassifId { get; set; }

    long? AllFlag { get; set; }

    long? Weight { get; set; }
}

[Display(Name = "UserLists_name", ResourceType = typeof(Resources))]
internal class UserLists : KeyedEntity, IUserLists
{
    [Display(Name = "UserLists_IsnLclassif_name", ResourceType = typeof(Resources))]
    public long? IsnLclassif { get; set; }

    [Display(Name = "UserLists_IsnList_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnList { get; set; }

    [InverseProperty("UserLists")]
    public List<ListItems> ListItems { get; set; } = new();

    ICollection<IListItems> IUserLists.ListItems { get => new CollectionAdapter<ListItems, IListItems>(ListItems); set => ListItems = value?.Cast<ListItems>().ToList(); }

    [Display(Name = "UserLists_RefIsnList_name", ResourceType = typeof(Resources))]
    public long? RefIsnList { get; set; }

    [Display(Name = "UserLists_Name_name", ResourceType = typeof(Resources))]
    public string Name { get; set; }

    [Display(Name = "UserLists_ClassifId_name", ResourceType = typeof(Resources))]
    public long ClassifId { get; set; }

    [Display(Name = "UserLists_AllFlag_name", ResourceType = typeof(Resources))]
    public long? AllFlag { get; set; }

    [Display(Name = "UserLists_Weight_name", ResourceType = typeof(Resources))]
    public long? Weight { get; set; }
}
