/*
 * Joins a user to a search request. Each part of the key (IsnUser, IsnRequest) is also the foreign
 * key of one navigation, so the same two values identify the row and reach its UserCl and
 * SrchRequest.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserRequest : IKeyedEntity
{
    long? IsnUser { get; set; }

    long? IsnRequest { get; set; }

    ISrchRequest SrchRequest { get; set; }

    IUserCl UserCl { get; set; }
}

[Display(Name = "UserRequest_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(IsnUser), nameof(IsnRequest))]
internal class UserRequest : KeyedEntity, IUserRequest
{
    [Display(Name = "UserRequest_IsnUser_name", ResourceType = typeof(Resources))]
    public long? IsnUser { get; set; }

    [Display(Name = "UserRequest_IsnRequest_name", ResourceType = typeof(Resources))]
    public long? IsnRequest { get; set; }

    [ForeignKey(nameof(IsnRequest))]
    public SrchRequest SrchRequest { get; set; }

    /// <summary>
    /// Both explicit members cast to the internal classes. Any other implementation of the
    /// interface throws InvalidCastException, while null is accepted.
    /// </summary>
    ISrchRequest IUserRequest.SrchRequest { get => SrchRequest; set => SrchRequest = (SrchRequest)value; }

    [ForeignKey(nameof(IsnUser))]
    public UserCl UserCl { get; set; }

    IUserCl IUserRequest.UserCl { get => UserCl; set => UserCl = (UserCl)value; }
}
