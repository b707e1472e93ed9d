/*
 * Maps one named parameter of a user. The key is the owner's IsnUserOwner plus ParmName, so a user
 * holds each parameter name at most once, and UserCl is reached through IsnUserOwner.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserParms : IKeyedEntity
{
    long? IsnUserOwner { get; set; }

    string ParmName { get; set; }

    string ParmValue { get; set; }

    string ParmGroup { get; set; }

    IUserCl UserCl { get; set; }
}

[Display(Name = "UserParms_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(IsnUserOwner), nameof(ParmName))]
internal class UserParms : KeyedEntity, IUserParms
{
    [Display(Name = "UserParms_IsnUserOwner_name", ResourceType = typeof(Resources))]
    public long? IsnUserOwner { get; set; }

    [Display(Name = "UserParms_ParmName_name", ResourceType = typeof(Resources))]
    public string ParmName { get; set; }

    /// <summary>
    /// ParmValue and ParmGroup are outside the key, so they can change without the row being
    /// treated as a different row.
    /// </summary>
    [Display(Name = "UserParms_ParmValue_name", ResourceType = typeof(Resources))]
    public string ParmValue { get; set; }

    [Display(Name = "UserParms_ParmGroup_name", ResourceType = typeof(Resources))]
    public string ParmGroup { get; set; }

    [ForeignKey(nameof(IsnUserOwner))]
    public UserCl UserCl { get; set; }

    /// <summary>
    /// Only the UserCl class can be assigned here; any other IUserCl implementation throws
    /// InvalidCastException.
    /// </summary>
    IUserCl IUserParms.UserCl { get => UserCl; set => UserCl = (UserCl)value; }
}
