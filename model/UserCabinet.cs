/*
 * Entity joining a UserCl to a Cabinet, keyed by the pair (IsnLclassif, IsnCabinet) so that each
 * user has at most one row per cabinet. It adds a Due string and four nullable long settings:
 * HomeCabinet, HideInaccessible, HideInaccessiblePrj and IsAssistant. Both navigations are exposed
 * through interface types whose setters cast back to the concrete classes.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserCabinet : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? IsnCabinet { get; set; }

    string Due { get; set; }

    long? HomeCabinet { get; set; }

    long? HideInaccessible { get; set; }

    long? HideInaccessiblePrj { get; set; }

    long? IsAssistant { get; set; }

    ICabinet Cabinet { get; set; }

    IUserCl UserCl { get; set; }
}

[Display(Name = "UserCabinet_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(IsnLclassif), nameof(IsnCabinet))]
internal class UserCabinet : KeyedEntity, IUserCabinet
{
    [Display(Name = "UserCabinet_IsnLclassif_name", ResourceType = typeof(Resources))]
    public long? IsnLclassif { get; set; }

    [Display(Name = "UserCabinet_IsnCabinet_name", ResourceType = typeof(Resources))]
    public long? IsnCabinet { get; set; }

    [Display(Name = "UserCabinet_Due_name", ResourceType = typeof(Resources))]
    public string Due { get; set; }

    [Display(Name = "UserCabinet_HomeCabinet_name", ResourceType = typeof(Resources))]
    public long? HomeCabinet { get; set; }

    [Display(Name = "UserCabinet_HideInaccessible_name", ResourceType = typeof(Resources))]
    public long? HideInaccessible { get; set; }

    [Display(Name = "UserCabinet_HideInaccessiblePrj_name", ResourceType = typeof(Resources))]
    public long? HideInaccessiblePrj { get; set; }

    [Display(Name = "UserCabinet_IsAssistant_name", ResourceType = typeof(Resources))]
    public long? IsAssistant { get; set; }

    /// <summary>
    /// IsnCabinet is both part of the composite key and the foreign key for Cabinet, so the row's
    /// identity and its cabinet link rest on the same value.
    /// </summary>
    [ForeignKey(nameof(IsnCabinet))]
    public Cabinet Cabinet { get; set; }

    /// <summary>
    /// Assigning an ICabinet that is not a Cabinet throws InvalidCastException.
    /// </summary>
    ICabinet IUserCabinet.Cabinet { get => Cabinet; set => Cabinet = (Cabinet)value; }

    [ForeignKey(nameof(IsnLclassif))]
    public UserCl UserCl { get; set; }

    IUserCl IUserCabinet.UserCl { get => UserCl; set => UserCl = (UserCl)value; }
}
