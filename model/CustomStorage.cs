/*
 * Defines a storage row keyed by ValueId together with Ordernum. It carries a string Value and an
 * owner given by OwnerKind and the string OwnerId.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ICustomStorage : IKeyedEntity
{
    string ValueId { get; set; }

    long? Ordernum { get; set; }

    string Value { get; set; }

    long? OwnerKind { get; set; }

    /// <summary>
    /// OwnerId is a string, unlike the long owner keys of CbPrintInfo and ClassifItemTag.
    /// </summary>
    string OwnerId { get; set; }
}

/// <summary>
/// The key has two parts, so rows ('X', 1) and ('X', 2) are distinct; one ValueId may span several
/// rows that are told apart by Ordernum.
/// </summary>
[Display(Name = "CustomStorage_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(ValueId), nameof(Ordernum))]
internal class CustomStorage : KeyedEntity, ICustomStorage
{
    [Display(Name = "CustomStorage_ValueId_name", ResourceType = typeof(Resources))]
    public string ValueId { get; set; }

    [Display(Name = "CustomStorage_Ordernum_name", ResourceType = typeof(Resources))]
    public long? Ordernum { get; set; }

    [Display(Name = "CustomStorage_Value_name", ResourceType = typeof(Resources))]
    public string Value { get; set; }

    [Display(Name = "CustomStorage_OwnerKind_name", ResourceType = typeof(Resources))]
    public long? OwnerKind { get; set; }

    [Display(Name = "CustomStorage_OwnerId_name", ResourceType = typeof(Resources))]
    public string OwnerId { get; set; }
}
