/*
 * Entity mapping an external identity, made of ExternalType plus ExternalId, to the UserCl whose
 * IsnLclassif it carries. IUserAuthExternalId exposes the user through the interface type.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserAuthExternalId : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    string ExternalType { get; set; }

    string ExternalId { get; set; }

    IUserCl UserCl { get; set; }
}

/// <summary>
/// The key is the full triple, so the same ExternalType and ExternalId may appear under two
/// IsnLclassif values, while repeating all three collides.
/// </summary>
[Display(Name = "UserAuthExternalId_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(IsnLclassif), nameof(ExternalType), nameof(ExternalId))]
internal class UserAuthExternalId : KeyedEntity, IUserAuthExternalId
{
    [Display(Name = "UserAuthExternalId_IsnLclassif_name", ResourceType = typeof(Resources))]
    public long? IsnLclassif { get; set; }

    [Display(Name = "UserAuthExternalId_ExternalType_name", ResourceType = typeof(Resources))]
    public string ExternalType { get; set; }

    [Display(Name = "UserAuthExternalId_ExternalId_name", ResourceType = typeof(Resources))]
    public string ExternalId { get; set; }

    [ForeignKey(nameof(IsnLclassif))]
    public UserCl UserCl { get; set; }

    /// <summary>
    /// The setter casts to UserCl, so only the concrete class or null can be assigned through the
    /// interface.
    /// </summary>
    IUserCl IUserAuthExternalId.UserCl { get => UserCl; set => UserCl = (UserCl)value; }
}
