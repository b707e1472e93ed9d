using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserCabinet : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? IsnCabinet { get; set; }

    string Due { get; set; }

    long? HomeCabinet { get; set; }
}

[Display(Name = "UserCabinet_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(IsnLclassif), nameof(IsnCabinet))]
internal class UserCabinet : KeyedEntity, IUserCabinet
{
    [Display(Name = "UserCabinet_IsnLclassif_name", ResourceType = typeof(Resources))]
    public long? IsnLclassif { get; set; }

    [Display(Name = "UserCabinet_IsnCabinet_name", ResourceType = typeof(Resources))]
    public long? IsnCabinet { get; set; }

    [Display(Name = "UserCabinet_Due_name", ResourceType = typeof(Resources))]
    public string Due { get; set; }

    [Display(Name = "UserCabinet_HomeCabinet_name", ResourceType = typeof(Resources))]
    public long? HomeCabinet { get; set; }
}
