/*
 * Defines a row keyed by IsnOwner together with OwnerKind. Its Owner property can be set in
 * memory, but EF Core never stores or loads it.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ICbPrintInfo : IKeyedEntity
{
    long? IsnOwner { get; set; }

    long? OwnerKind { get; set; }

    IKeyedEntity Owner { get; set; }
}

/// <summary>
/// Both key parts are needed to find one row: the same IsnOwner with OwnerKind 1 and with OwnerKind
/// 2 gives two separate rows.
/// </summary>
[Display(Name = "CbPrintInfo_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(IsnOwner), nameof(OwnerKind))]
internal class CbPrintInfo : KeyedEntity, ICbPrintInfo
{
    [Display(Name = "CbPrintInfo_IsnOwner_name", ResourceType = typeof(Resources))]
    public long? IsnOwner { get; set; }

    [Display(Name = "CbPrintInfo_OwnerKind_name", ResourceType = typeof(Resources))]
    public long? OwnerKind { get; set; }

    [NotMapped]
    public IKeyedEntity Owner { get; set; }
}
