/*
 * Defines the lookup entity that Prot rows join to, keyed by the triple TableId, OperId and
 * SuboperId. Each row carries a description and a note for that triple.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IProtName : IKeyedEntity
{
    string TableId { get; set; }

    string OperId { get; set; }

    string SuboperId { get; set; }

    string Describtion { get; set; }

    string Note { get; set; }
}

/// <summary>
/// Because the key is composite with string parts, each distinct triple is exactly one row, and
/// Prot's ForeignKey lists the same three names in this same order.
/// </summary>
[Display(Name = "ProtName_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(TableId), nameof(OperId), nameof(SuboperId))]
internal class ProtName : KeyedEntity, IProtName
{
    [Display(Name = "ProtName_TableId_name", ResourceType = typeof(Resources))]
    public string TableId { get; set; }

    [Display(Name = "ProtName_OperId_name", ResourceType = typeof(Resources))]
    public string OperId { get; set; }

    [Display(Name = "ProtName_SuboperId_name", ResourceType = typeof(Resources))]
    public string SuboperId { get; set; }

    [Display(Name = "ProtName_Describtion_name", ResourceType = typeof(Resources))]
    public string Describtion { get; set; }

    [Display(Name = "ProtName_Note_name", ResourceType = typeof(Resources))]
    public string Note { get; set; }
}
