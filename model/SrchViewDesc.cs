/*
 * Maps a SrchViewDesc row keyed by IsnViewDesc that belongs to a SrchView through IsnView, with an
 * Ordernum column.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISrchViewDesc : IKeyedEntity
{
    long? IsnViewDesc { get; set; }

    long? IsnView { get; set; }

    long? Ordernum { get; set; }

    ISrchView SrchView { get; set; }
}

[Display(Name = "SrchViewDesc_name", ResourceType = typeof(Resources))]
internal class SrchViewDesc : KeyedEntity, ISrchViewDesc
{
    [Display(Name = "SrchViewDesc_IsnViewDesc_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnViewDesc { get; set; }

    [Display(Name = "SrchViewDesc_IsnView_name", ResourceType = typeof(Resources))]
    public long? IsnView { get; set; }

    [Display(Name = "SrchViewDesc_Ordernum_name", ResourceType = typeof(Resources))]
    public long? Ordernum { get; set; }

    /// <summary>
    /// IsnView holds the owning view's key. This end pairs with SrchView.SrchViewDescs, so a row
    /// loaded with both appears in that list.
    /// </summary>
    [ForeignKey(nameof(IsnView))]
    public SrchView SrchView { get; set; }

    /// <summary>
    /// A null value passes through, but any other ISrchView implementation throws
    /// InvalidCastException.
    /// </summary>
    ISrchView ISrchViewDesc.SrchView { get => SrchView; set => SrchView = (SrchView)value; }
}
