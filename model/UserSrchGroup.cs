/*
 * Pairs a user with a search group through their two key values only. It has no navigations, so
 * reaching either side goes through IsnUser or IsnGroup directly.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserSrchGroup : IKeyedEntity
{
    long? IsnUser { get; set; }

    long? IsnGroup { get; set; }
}

[Display(Name = "UserSrchGroup_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(IsnUser), nameof(IsnGroup))]
internal class UserSrchGroup : KeyedEntity, IUserSrchGroup
{
    /// <summary>
    /// Neither field is marked as a foreign key, so the pair is stored without any link that Entity
    /// Framework checks.
    /// </summary>
    [Display(Name = "UserSrchGroup_IsnUser_name", ResourceType = typeof(Resources))]
    public long? IsnUser { get; set; }

    [Display(Name = "UserSrchGroup_IsnGroup_name", ResourceType = typeof(Resources))]
    public long? IsnGroup { get; set; }
}
