using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IAddress : IKeyedEntity
{
    long? IsnAddress { get; set; }

    long? IsnOwner { get; set; }

    IKeyedEntity Owner { get; set; }

    long? KindOwner { get; set; }

    long? Ordernum { get; set; }

    string Addres { get; set; }

    string Zipcode { get; set; }

    string Settlement { get; set; }

    long? IsnRegion { get; set; }
}

internal class Address : KeyedEntity, IAddress
{
    [Key]
    public long? IsnAddress { get; set; }

    public long? IsnOwner { get; set; }

    [NotMapped]
    public IKeyedEntity Owner { get; set; }

    public long? KindOwner { get; set; }

    public long? Ordernum { get; set; }

    public string Addres { get; set; }

    public string Zipcode { get; set; }

    public string Settlement { get; set; }

    public long? IsnRegion { get; set; }
}
