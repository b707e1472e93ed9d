/*
 * Maps an Sgroup row keyed by IsnSgroup, storing the Securgroup string and a Securlevel number.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISgroup : IKeyedEntity
{
    long? IsnSgroup { get; set; }

    string Securgroup { get; set; }

    long? Securlevel { get; set; }
}

[Display(Name = "Sgroup_name", ResourceType = typeof(Resources))]
internal class Sgroup : KeyedEntity, ISgroup
{
    [Display(Name = "Sgroup_IsnSgroup_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnSgroup { get; set; }

    [Display(Name = "Sgroup_Securgroup_name", ResourceType = typeof(Resources))]
    public string Securgroup { get; set; }

    /// <summary>
    /// Securlevel is a plain column here; this class declares no foreign key tying it to
    /// SecurityCl.Securlevel.
    /// </summary>
    [Display(Name = "Sgroup_Securlevel_name", ResourceType = typeof(Resources))]
    public long? Securlevel { get; set; }
}
