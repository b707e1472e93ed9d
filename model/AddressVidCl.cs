using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IAddressVidCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? Weight { get; set; }
}

internal class AddressVidCl : KeyedEntity, IAddressVidCl
{
    public long? IsnLclassif { get; set; }

    public long? Weight { get; set; }
}
