/*
 * Maps a membership row that joins a SrchGroup to a request number, keyed by the pair IsnGroup and
 * IsnRequest.
 */
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISrchGroupItem : IKeyedEntity
{
    long? IsnGroup { get; set; }

    long? Weight { get; set; }

    long? IsnRequest { get; set; }

    ISrchGroup SrchGroup { get; set; }
}

[Display(Name = "SrchGroupItem_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(IsnGroup), nameof(IsnRequest))]
internal class SrchGroupItem : KeyedEntity, ISrchGroupItem
{
    [Display(Name = "SrchGroupItem_IsnGroup_name", ResourceType = typeof(Resources))]
    public long? IsnGroup { get; set; }

    [Display(Name = "SrchGroupItem_Weight_name", ResourceType = typeof(Resources))]
    public long? Weight { get; set; }

    [Display(Name = "SrchGroupItem_IsnRequest_name", ResourceType = typeof(Resources))]
    public long? IsnRequest { get; set; }

    [ForeignKey(nameof(IsnGroup))]
    public SrchGroup SrchGroup { get; set; }

    /// <summary>
    /// A null value passes the cast, but another ISrchGroup implementation throws
    /// InvalidCastException.
    /// </summary>
    ISrchGroup ISrchGroupItem.SrchGroup { get => SrchGroup; set => SrchGroup = (SrchGroup)value; }
}
