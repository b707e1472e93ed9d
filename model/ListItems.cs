/*
 * Maps entries of a UserLists list. Each row pairs IsnList with a RefIsn and a Weight, and EF Core
 * reaches the owning list through the UserLists navigation.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IListItems : IKeyedEntity
{
    long? IsnList { get; set; }

    long? Weight { get; set; }

    long? RefIsn { get; set; }

    IUserLists UserLists { get; set; }
}

/// <summary>
/// There is one row per RefIsn within a list: list 5 can hold RefIsn 10 and 11 once each, and
/// adding 10 again clashes with the key.
/// </summary>
[Display(Name = "ListItems_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(IsnList), nameof(RefIsn))]
internal class ListItems : KeyedEntity, IListItems
{
    [Display(Name = "ListItems_IsnList_name", ResourceType = typeof(Resources))]
    public long? IsnList { get; set; }

    [Display(Name = "ListItems_Weight_name", ResourceType = typeof(Resources))]
    public long? Weight { get; set; }

    [Display(Name = "ListItems_RefIsn_name", ResourceType = typeof(Resources))]
    public long? RefIsn { get; set; }

    /// <summary>
    /// This navigation reaches the owning list through IsnList, which is also the first part of the
    /// key.
    /// </summary>
    [ForeignKey(nameof(IsnList))]
    public UserLists UserLists { get; set; }

    /// <summary>
    /// The setter casts to UserLists, so other IUserLists implementations throw
    /// InvalidCastException.
    /// </summary>
    IUserLists IListItems.UserLists { get => UserLists; set => UserLists = (UserLists)value; }
}
