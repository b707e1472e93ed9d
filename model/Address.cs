using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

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

    long? Deleted { get; set; }

    long? Protected { get; set; }
}

[Display(Name = "Address_name", ResourceType = typeof(Resources))]
internal class Address : KeyedEntity, IAddress
{
    [Display(Name = "Address_IsnAddress_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnAddress { get; set; }

    [Display(Name = "Address_IsnOwner_name", ResourceType = typeof(Resources))]
    public long? IsnOwner { get; set; }

    [NotMapped]
    public IKeyedEntity Owner { get; set; }

    [Display(Name = "Address_KindOwner_name", ResourceType = typeof(Resources))]
    public long? KindOwner { get; set; }

    [Display(Name = "Address_Ordernum_name", ResourceType = typeof(Resources))]
    public long? Ordernum { get; set; }

    [Display(Name = "Address_Addres_name", ResourceType = typeof(Resources))]
    public string Addres { get; set; }

    [Display(Name = "Address_Zipcode_name", ResourceType = typeof(Resources))]
    public string Zipcode { get; set; }

    [Display(Name = "Address_Settlement_name", ResourceType = typeof(Resources))]
    public string Settlement { get; set; }

    [Display(Name = "Address_IsnRegion_name", ResourceType = typeof(Resources))]
    public long? IsnRegion { get; set; }

    [Display(Name = "Address_Deleted_name", ResourceType = typeof(Resources))]
    public long? Deleted { get; set; }

    [Display(Name = "Address_Protected_name", ResourceType = typeof(Resources))]
    public long? Protected { get; set; }
}
