using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefUfolder : IKeyedEntity
{
    long? IsnRefUfolder { get; set; }
}

[Display(Name = "RefUfolder_name", ResourceType = typeof(Resources))]
internal class RefUfolder : KeyedEntity, IRefUfolder
{
    [Display(Name = "RefUfolder_IsnRefUfolder_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnRefUfolder { get; set; }
}
