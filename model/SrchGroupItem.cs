using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISrchGroupItem : IKeyedEntity
{
    long? IsnGroup { get; set; }

    long? Weight { get; set; }

    long? IsnRequest { get; set; }

    ISrchGroup SrchGroup { get; set; }
}

internal class SrchGroupItem : KeyedEntity, ISrchGroupItem
{
    public long? IsnGroup { get; set; }

    public long? Weight { get; set; }

    public long? IsnRequest { get; set; }

    [ForeignKey(nameof(IsnGroup))]
    public SrchGroup SrchGroup { get; set; }

    ISrchGroup ISrchGroupItem.SrchGroup { get => SrchGroup; set => SrchGroup = (SrchGroup)value; }
}
