using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserHistory : IKeyedEntity
{
    long? IsnLclassif { get; set; }
}

[Display(Name = "UserHistory_name", ResourceType = typeof(Resources))]
internal class UserHistory : KeyedEntity, IUserHistory
{
    [Display(Name = "UserHistory_IsnLclassif_name", ResourceType = typeof(Resources))]
    public long? IsnLclassif { get; set; }
}
