using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IAddress : IKeyedEntity
{
    long? IsnAddress { get; set; }

    long? IsnOwner { get; set; }
}

internal class Address : KeyedEntity, IAddress
{
    [Key]
    public long? IsnAddress { get; set; }

    public long? IsnOwner { get; set; }
}
