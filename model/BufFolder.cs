using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IBufFolder : IKeyedEntity
{
    long? KindFolder { get; set; }

    string Name { get; set; }

    long? IsnFolder { get; set; }

    long? Weight { get; set; }
}

[Display(Name = "BufFolder_name", ResourceType = typeof(Resources))]
internal class BufFolder : KeyedEntity, IBufFolder
{
    [Display(Name = "BufFolder_KindFolder_name", ResourceType = typeof(Resources))]
    public long? KindFolder { get; set; }

    [Display(Name = "BufFolder_Name_name", ResourceType = typeof(Resources))]
    public string Name { get; set; }

    [Display(Name = "BufFolder_IsnFolder_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnFolder { get; set; }

    [Display(Name = "BufFolder_Weight_name", ResourceType = typeof(Resources))]
    public long? Weight { get; set; }
}
