using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ICbPrintInfo : IKeyedEntity
{
    long? IsnOwner { get; set; }

    long? OwnerKind { get; set; }

    IKeyedEntity Owner { get; set; }
}

internal class CbPrintInfo : KeyedEntity, ICbPrintInfo
{
    public long? IsnOwner { get; set; }

    public long? OwnerKind { get; set; }

    [NotMapped]
    public IKeyedEntity Owner { get; set; }
}
