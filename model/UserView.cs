/*
 * Joins a user to a search view. Each part of the key (IsnUser, IsnView) is also the foreign key
 * of one navigation: SrchView through IsnView and UserCl through IsnUser.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserView : IKeyedEntity
{
    long? IsnUser { get; set; }

    long? IsnView { get; set; }

    ISrchView SrchView { get; set; }

    IUserCl UserCl { get; set; }
}

[Display(Name = "UserView_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(IsnUser), nameof(IsnView))]
internal class UserView : KeyedEntity, IUserView
{
    [Display(Name = "UserView_IsnUser_name", ResourceType = typeof(Resources))]
    public long? IsnUser { get; set; }

    [Display(Name = "UserView_IsnView_name", ResourceType = typeof(Resources))]
    public long? IsnView { get; set; }

    [ForeignKey(nameof(IsnView))]
    public SrchView SrchView { get; set; }

    /// <summary>
    /// Both explicit members cast to the internal classes, so another implementation of the
    /// interface throws InvalidCastException.
    /// </summary>
    ISrchView IUserView.SrchView { get => SrchView; set => SrchView = (SrchView)value; }

    [ForeignKey(nameof(IsnUser))]
    public UserCl UserCl { get; set; }

    IUserCl IUserView.UserCl { get => UserCl; set => UserCl = (UserCl)value; }
}
