using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IForward : IKeyedEntity
{
    long? IsnForward { get; set; }

    long? IsnDoc { get; set; }

    string DueDep { get; set; }

    string DueAdresat { get; set; }
}

[Display(Name = "Forward_name", ResourceType = typeof(Resources))]
internal class Forward : KeyedEntity, IForward
{
    [Display(Name = "Forward_IsnForward_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnForward { get; set; }

    [Display(Name = "Forward_IsnDoc_name", ResourceType = typeof(Resources))]
    public long? IsnDoc { get; set; }

    [Display(Name = "Forward_DueDep_name", ResourceType = typeof(Resources))]
    public string DueDep { get; set; }

    [Display(Name = "Forward_DueAdresat_name", ResourceType = typeof(Resources))]
    public string DueAdresat { get; set; }
}
