/*
 * Row model keyed by IsnNum with a Num string, a SeriaSid number and a DueDocgroup string. It
 * declares no navigation, so DueDocgroup is stored only as text.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface INumerator : IKeyedEntity
{
    long? IsnNum { get; set; }

    string Num { get; set; }

    long? SeriaSid { get; set; }

    string DueDocgroup { get; set; }
}

[Display(Name = "Numerator_name", ResourceType = typeof(Resources))]
internal class Numerator : KeyedEntity, INumerator
{
    [Display(Name = "Numerator_IsnNum_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnNum { get; set; }

    [Display(Name = "Numerator_Num_name", ResourceType = typeof(Resources))]
    public string Num { get; set; }

    /// <summary>
    /// SeriaSid is nullable and has no constraint in this class, so a row need not carry a value.
    /// </summary>
    [Display(Name = "Numerator_SeriaSid_name", ResourceType = typeof(Resources))]
    public long? SeriaSid { get; set; }

    [Display(Name = "Numerator_DueDocgroup_name", ResourceType = typeof(Resources))]
    public string DueDocgroup { get; set; }
}
