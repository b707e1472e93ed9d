using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDocRcReadView : IKeyedEntity
{
    long IsnLclassif { get; set; }

    long? IsnDoc { get; set; }
}

[Display(Name = "DocRcReadView_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(IsnLclassif), nameof(IsnDoc))]
internal class DocRcReadView : KeyedEntity, IDocRcReadView
{
    [Display(Name = "DocRcReadView_IsnLclassif_name", ResourceType = typeof(Resources))]
    public long IsnLclassif { get; set; }

    [Display(Name = "DocRcReadView_IsnDoc_name", ResourceType = typeof(Resources))]
    public long? IsnDoc { get; set; }
}
