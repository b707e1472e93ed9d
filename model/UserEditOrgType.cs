using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUserEditOrgType : IKeyedEntity
{
    long? IsnUser { get; set; }
}

[Display(Name = "UserEditOrgType_name", ResourceType = typeof(Resources))]
internal class UserEditOrgType : KeyedEntity, IUserEditOrgType
{
    [Display(Name = "UserEditOrgType_IsnUser_name", ResourceType = typeof(Resources))]
    public long? IsnUser { get; set; }
}
