using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IReestrNew : IKeyedEntity
{
    long? IsnDelivery { get; set; }

    long? IsnReestr { get; set; }

    ICollection<ISendPackage> SendPackages { get; set; }
}

internal class ReestrNew : KeyedEntity, IReestrNew
{
    public long? IsnDelivery { get; set; }

    [Key]
    public long? IsnReestr { get; set; }

    [InverseProperty("ReestrNew")]
    public List<SendPackage> SendPackages { get; set; } = new();

    ICollection<ISendPackage> IReestrNew.SendPackages { get => new CollectionAdapter<SendPackage, ISendPackage>(SendPackages); set => SendPackages = value?.Cast<SendPackage>().ToList(); }
}
