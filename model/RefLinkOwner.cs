/*
 * Maps the owner record of a linked document, keyed by the pair IsnLinkedDoc and KindLinkedDoc. It
 * carries a DueDocgroup, a free-form number and a document date. RefLink rows hold the same pair
 * of values and reference this type only through an unmapped property.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefLinkOwner : IKeyedEntity
{
    long? IsnLinkedDoc { get; set; }

    long? KindLinkedDoc { get; set; }

    string DueDocgroup { get; set; }

    string FreeNum { get; set; }

    DateTime? DocDate { get; set; }
}

/// <summary>
/// The composite key (IsnLinkedDoc, KindLinkedDoc) lets the same IsnLinkedDoc appear once per
/// KindLinkedDoc. EF Core needs both parts non-null to track a row.
/// </summary>
[Display(Name = "RefLinkOwner_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(IsnLinkedDoc), nameof(KindLinkedDoc))]
internal class RefLinkOwner : KeyedEntity, IRefLinkOwner
{
    [Display(Name = "RefLinkOwner_IsnLinkedDoc_name", ResourceType = typeof(Resources))]
    public long? IsnLinkedDoc { get; set; }

    [Display(Name = "RefLinkOwner_KindLinkedDoc_name", ResourceType = typeof(Resources))]
    public long? KindLinkedDoc { get; set; }

    [Display(Name = "RefLinkOwner_DueDocgroup_name", ResourceType = typeof(Resources))]
    public string DueDocgroup { get; set; }

    [Display(Name = "RefLinkOwner_FreeNum_name", ResourceType = typeof(Resources))]
    public string FreeNum { get; set; }

    [Display(Name = "RefLinkOwner_DocDate_name", ResourceType = typeof(Resources))]
    public DateTime? DocDate { get; set; }
}
