using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISrchViewDesc : IKeyedEntity
{
    long? IsnViewDesc { get; set; }

    long? IsnView { get; set; }

    long? Ordernum { get; set; }

    ISrchView SrchView { get; set; }
}

internal class SrchViewDesc : KeyedEntity, ISrchViewDesc
{
    public long? IsnViewDesc { get; set; }

    public long? IsnView { get; set; }

    public long? Ordernum { get; set; }

    [ForeignKey(nameof(IsnView))]
    public SrchView SrchView { get; set; }

    ISrchView ISrchViewDesc.SrchView { get => SrchView; set => SrchView = (SrchView)value; }
}
