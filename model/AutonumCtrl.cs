using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IAutonumCtrl : IKeyedEntity
{
    string TabName { get; set; }

    long? Value { get; set; }
}

[Display(Name = "AutonumCtrl_name", ResourceType = typeof(Resources))]
internal class AutonumCtrl : KeyedEntity, IAutonumCtrl
{
    [Display(Name = "AutonumCtrl_TabName_name", ResourceType = typeof(Resources))]
    [Key]
    public string TabName { get; set; }

    [Display(Name = "AutonumCtrl_Value_name", ResourceType = typeof(Resources))]
    public long? Value { get; set; }
}
