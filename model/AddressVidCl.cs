using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IAddressVidCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? Weight { get; set; }

    string ClassifName { get; set; }

    long? Deleted { get; set; }

    long? Protected { get; set; }
}

[Display(Name = "AddressVidCl_name", ResourceType = typeof(Resources))]
internal class AddressVidCl : KeyedEntity, IAddressVidCl
{
    [Display(Name = "AddressVidCl_IsnLclassif_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnLclassif { get; set; }

    [Display(Name = "AddressVidCl_Weight_name", ResourceType = typeof(Resources))]
    public long? Weight { get; set; }

    [Display(Name = "AddressVidCl_ClassifName_name", ResourceType = typeof(Resources))]
    public string ClassifName { get; set; }

    [Display(Name = "AddressVidCl_Deleted_name", ResourceType = typeof(Resources))]
    public long? Deleted { get; set; }

    [Display(Name = "AddressVidCl_Protected_name", ResourceType = typeof(Resources))]
    public long? Protected { get; set; }
}
