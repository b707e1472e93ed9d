using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IArDocgroup : IKeyedEntity
{
    long? IsnDocgroup { get; set; }

    long? IsnArDescript { get; set; }

    long? ArMandatory { get; set; }

    string DefValue { get; set; }

    IArDescript ArDescript { get; set; }

    long? IsnArDocgroup { get; set; }

    long? IsDel { get; set; }
}

[Display(Name = "ArDocgroup_name", ResourceType = typeof(Resources))]
[PrimaryKey(nameof(IsnDocgroup), nameof(IsnArDescript))]
internal class ArDocgroup : KeyedEntity, IArDocgroup
{
    [Display(Name = "ArDocgroup_IsnDocgroup_name", ResourceType = typeof(Resources))]
    public long? IsnDocgroup { get; set; }

    [Display(Name = "ArDocgroup_IsnArDescript_name", ResourceType = typeof(Resources))]
    public long? IsnArDescript { get; set; }

    [Display(Name = "ArDocgroup_ArMandatory_name", ResourceType = typeof(Resources))]
    public long? ArMandatory { get; set; }

    [Display(Name = "ArDocgroup_DefValue_name", ResourceType = typeof(Resources))]
    public string DefValue { get; set; }

    [ForeignKey(nameof(IsnArDescript))]
    public ArDescript ArDescript { get; set; }

    IArDescript IArDocgroup.ArDescript { get => ArDescript; set => ArDescript = (ArDescript)value; }

    [Display(Name = "ArDocgroup_IsnArDocgroup_name", ResourceType = typeof(Resources))]
    public long? IsnArDocgroup { get; set; }

    [Display(Name = "ArDocgroup_IsDel_name", ResourceType = typeof(Resources))]
    public long? IsDel { get; set; }
}
