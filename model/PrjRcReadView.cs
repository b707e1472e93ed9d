/*
 * Maps a two-column link between a classifier entry (IsnLclassif) and a project (IsnPrj). The
 * composite PrimaryKey makes each pair unique, so one project can appear once per classifier
 * entry. There are no navigations, only the raw key values.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPrjRcReadView : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? IsnPrj { get; set; }
}

[Display(Name = "PrjRcReadView_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(IsnLclassif), nameof(IsnPrj))]
internal class PrjRcReadView : KeyedEntity, IPrjRcReadView
{
    [Display(Name = "PrjRcReadView_IsnLclassif_name", ResourceType = typeof(Resources))]
    public long? IsnLclassif { get; set; }

    [Display(Name = "PrjRcReadView_IsnPrj_name", ResourceType = typeof(Resources))]
    public long? IsnPrj { get; set; }
}
