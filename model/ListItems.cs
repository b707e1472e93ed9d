using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IListItems : IKeyedEntity
{
    long? IsnList { get; set; }

    long? Weight { get; set; }

    long? RefIsn { get; set; }

    IUserLists UserLists { get; set; }
}

internal class ListItems : KeyedEntity, IListItems
{
    public long? IsnList { get; set; }

    public long? Weight { get; set; }

    public long? RefIsn { get; set; }

    [ForeignKey(nameof(IsnList))]
    public UserLists UserLists { get; set; }

    IUserLists IListItems.UserLists { get => UserLists; set => UserLists = (UserLists)value; }
}
