using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ICabinet : IKeyedEntity
{
    long? IsnCabinet { get; set; }

    string Due { get; set; }
}

[Display(Name = "Cabinet_name", ResourceType = typeof(Resources))]
internal class Cabinet : KeyedEntity, ICabinet
{
    [Display(Name = "Cabinet_IsnCabinet_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnCabinet { get; set; }

    [Display(Name = "Cabinet_Due_name", ResourceType = typeof(Resources))]
    public string Due { get; set; }
}
