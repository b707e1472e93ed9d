using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IBrirariaJob : IKeyedEntity
{
    long? IsnBrirariaJob { get; set; }
}

[Display(Name = "BrirariaJob_name", ResourceType = typeof(Resources))]
internal class BrirariaJob : KeyedEntity, IBrirariaJob
{
    [Display(Name = "BrirariaJob_IsnBrirariaJob_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnBrirariaJob { get; set; }
}
