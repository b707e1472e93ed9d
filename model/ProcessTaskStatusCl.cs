/*
 * Defines a minimal classifier entity keyed by IsnLclassif. Its only other column, IsFinal, is
 * stored as a nullable long rather than a bool, so callers compare numbers instead of testing a
 * flag.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IProcessTaskStatusCl : IKeyedEntity
{
    long? IsnLclassif { get; set; }

    long? IsFinal { get; set; }
}

[Display(Name = "ProcessTaskStatusCl_name", ResourceType = typeof(Resources))]
internal class ProcessTaskStatusCl : KeyedEntity, IProcessTaskStatusCl
{
    [Display(Name = "ProcessTaskStatusCl_IsnLclassif_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnLclassif { get; set; }

    [Display(Name = "ProcessTaskStatusCl_IsFinal_name", ResourceType = typeof(Resources))]
    public long? IsFinal { get; set; }
}
