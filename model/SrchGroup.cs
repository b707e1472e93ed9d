/*
 * Maps a SrchGroup row keyed by IsnGroup, with a Weight and the SrchGroupItem rows whose IsnGroup
 * points to it.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISrchGroup : IKeyedEntity
{
    long? IsnGroup { get; set; }

    long? Weight { get; set; }

    ICollection<ISrchGroupItem> SrchGroupItems { get; set; }
}

[Display(Name = "SrchGroup_name", ResourceType = typeof(Resources))]
internal class SrchGroup : KeyedEntity, ISrchGroup
{
    [Display(Name = "SrchGroup_IsnGroup_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnGroup { get; set; }

    [Display(Name = "SrchGroup_Weight_name", ResourceType = typeof(Resources))]
    public long? Weight { get; set; }

    /// <summary>
    /// This pairs with SrchGroupItem.SrchGroup; both ends describe the one relationship keyed by
    /// SrchGroupItem.IsnGroup.
    /// </summary>
    [InverseProperty("SrchGroup")]
    public List<SrchGroupItem> SrchGroupItems { get; set; } = new();

    /// <summary>
    /// Each get wraps the list in a new adapter. Each set replaces the list with a copy, or with
    /// null when given null.
    /// </summary>
    ICollection<ISrchGroupItem> ISrchGroup.SrchGroupItems { get => new CollectionAdapter<SrchGroupItem, ISrchGroupItem>(SrchGroupItems); set => SrchGroupItems = value?.Cast<SrchGroupItem>().ToList(); }
}
