/*
 * Records that a project (IsnPrj) has a forum row keyed by IsnPrjForum. The interface exposes the
 * linked project record, and the explicit setter casts it down to the internal PrjRc type.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjForum : IKeyedEntity
{
    long? IsnPrj { get; set; }

    long? IsnPrjForum { get; set; }

    IPrjRc PrjRc { get; set; }
}

[Display(Name = "PrjForum_name", ResourceType = typeof(Resources))]
internal class PrjForum : KeyedEntity, IPrjForum
{
    [Display(Name = "PrjForum_IsnPrj_name", ResourceType = typeof(Resources))]
    public long? IsnPrj { get; set; }

    [Display(Name = "PrjForum_IsnPrjForum_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnPrjForum { get; set; }

    [ForeignKey(nameof(IsnPrj))]
    public PrjRc PrjRc { get; set; }

    /// <summary>
    /// Accepts only the concrete PrjRc; other implementations fail the cast.
    /// </summary>
    IPrjRc IPrjForum.PrjRc { get => PrjRc; set => PrjRc = (PrjRc)value; }
}
