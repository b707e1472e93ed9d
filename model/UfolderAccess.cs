using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IUfolderAccess : IKeyedEntity
{
    long? IsnUfolder { get; set; }

    long? IsnGrantee { get; set; }
}

[Display(Name = "UfolderAccess_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(IsnUfolder), nameof(IsnGrantee))]
internal class UfolderAccess : KeyedEntity, IUfolderAccess
{
    [Display(Name = "UfolderAccess_IsnUfolder_name", ResourceType = typeof(Resources))]
    public long? IsnUfolder { get; set; }

    [Display(Name = "UfolderAccess_IsnGrantee_name", ResourceType = typeof(Resources))]
    public long? IsnGrantee { get; set; }
}
