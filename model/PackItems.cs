using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IPackItems : IKeyedEntity
{
    long? IsnPackitem { get; set; }

    long? OrderNum { get; set; }

    long? IsnPackage { get; set; }

    ISendPackage SendPackage { get; set; }

    long? IsnRefSend { get; set; }
}

internal class PackItems : KeyedEntity, IPackItems
{
    public long? IsnPackitem { get; set; }

    public long? OrderNum { get; set; }

    public long? IsnPackage { get; set; }

    [ForeignKey(nameof(IsnPackage))]
    public SendPackage SendPackage { get; set; }

    ISendPackage IPackItems.SendPackage { get => SendPackage; set => SendPackage = (SendPackage)value; }

    public long? IsnRefSend { get; set; }
}
