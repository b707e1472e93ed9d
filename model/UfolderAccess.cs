/*
 * Entity linking one Ufolder to one grantee through three nullable long flags: CanUpdate,
 * CanDelete and CanAdmin. The Ufolder navigation exists only on the class, so callers using
 * IUfolderAccess see the ids but not the folder.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUfolderAccess : IKeyedEntity
{
    long? IsnUfolder { get; set; }

    long? IsnGrantee { get; set; }

    long? CanUpdate { get; set; }

    long? CanDelete { get; set; }

    long? CanAdmin { get; set; }
}

/// <summary>
/// The composite key (IsnUfolder, IsnGrantee) allows one row per folder and grantee pair; a second
/// grant for the same pair collides on the key instead of adding a row.
/// </summary>
[Display(Name = "UfolderAccess_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(IsnUfolder), nameof(IsnGrantee))]
internal class UfolderAccess : KeyedEntity, IUfolderAccess
{
    [Display(Name = "UfolderAccess_IsnUfolder_name", ResourceType = typeof(Resources))]
    public long? IsnUfolder { get; set; }

    [Display(Name = "UfolderAccess_IsnGrantee_name", ResourceType = typeof(Resources))]
    public long? IsnGrantee { get; set; }

    [Display(Name = "UfolderAccess_CanUpdate_name", ResourceType = typeof(Resources))]
    public long? CanUpdate { get; set; }

    [Display(Name = "UfolderAccess_CanDelete_name", ResourceType = typeof(Resources))]
    public long? CanDelete { get; set; }

    [Display(Name = "UfolderAccess_CanAdmin_name", ResourceType = typeof(Resources))]
    public long? CanAdmin { get; set; }

    [ForeignKey(nameof(IsnUfolder))]
    public Ufolder Ufolder { get; set; }
}
