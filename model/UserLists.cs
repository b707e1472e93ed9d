using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserLists : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? IsnList { get; set; }

    ICollection<IListItems> ListItems { get; set; }
}

internal class UserLists : KeyedEntity, IUserLists
{
    public long? IsnLclassif { get; set; }

    [Key]
    public long? IsnList { get; set; }

    [InverseProperty("UserLists")]
    public List<ListItems> ListItems { get; set; } = new();

    ICollection<IListItems> IUserLists.ListItems { get => new CollectionAdapter<ListItems, IListItems>(ListItems); set => ListItems = value?.Cast<ListItems>().ToList(); }
}
