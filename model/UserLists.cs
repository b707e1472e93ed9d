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
}
