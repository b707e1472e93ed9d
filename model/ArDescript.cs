using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IArDescript : IKeyedEntity
{
    long? IsnArDescript { get; set; }

    string Owner { get; set; }

    string ApiName { get; set; }

    string GqlApiName { get; set; }

    string UiName { get; set; }

    string ArType { get; set; }

    long? UseListFlag { get; set; }

    decimal? MinVal { get; set; }

    decimal? MaxVal { get; set; }

    ICollection<IArValueList> ArValueLists { get; set; }

    long? MaxLen { get; set; }

    long? ArPrecision { get; set; }

    string Status { get; set; }

    long? NoCopy { get; set; }

    ICollection<IArDocgroup> ArDocgroups { get; set; }

    long? IsMultiline { get; set; }

    long? UiReadonly { get; set; }
}

[Display(Name = "ArDescript_name", ResourceType = typeof(Resources))]
internal class ArDescript : KeyedEntity, IArDescript
{
    [Display(Name = "ArDescript_IsnArDescript_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnArDescript { get; set; }

    [Display(Name = "ArDescript_Owner_name", ResourceType = typeof(Resources))]
    public string Owner { get; set; }

    [Display(Name = "ArDescript_ApiName_name", ResourceType = typeof(Resources))]
    public string ApiName { get; set; }

    [Display(Name = "ArDescript_GqlApiName_name", ResourceType = typeof(Resources))]
    public string GqlApiName { get; set; }

    [Display(Name = "ArDescript_UiName_name", ResourceType = typeof(Resources))]
    public string UiName { get; set; }

    [Display(Name = "ArDescript_ArType_name", ResourceType = typeof(Resources))]
    public string ArType { get; set; }

    [Display(Name = "ArDescript_UseListFlag_name", ResourceType = typeof(Resources))]
    public long? UseListFlag { get; set; }

    [Display(Name = "ArDescript_MinVal_name", ResourceType = typeof(Resources))]
    public decimal? MinVal { get; set; }

    [Display(Name = "ArDescript_MaxVal_name", ResourceType = typeof(Resources))]
    public decimal? MaxVal { get; set; }

    [ForeignKey("IsnArDescript")]
    public List<ArValueList> ArValueLists { get; set; } = new();

    ICollection<IArValueList> IArDescript.ArValueLists { get => new CollectionAdapter<ArValueList, IArValueList>(ArValueLists); set => ArValueLists = value?.Cast<ArValueList>().ToList(); }

    [Display(Name = "ArDescript_MaxLen_name", ResourceType = typeof(Resources))]
    public long? MaxLen { get; set; }

    [Display(Name = "ArDescript_ArPrecision_name", ResourceType = typeof(Resources))]
    public long? ArPrecision { get; set; }

    [Display(Name = "ArDescript_Status_name", ResourceType = typeof(Resources))]
    public string Status { get; set; }

    [Display(Name = "ArDescript_NoCopy_name", ResourceType = typeof(Resources))]
    public long? NoCopy { get; set; }

    [InverseProperty("ArDescript")]
    public List<ArDocgroup> ArDocgroups { get; set; } = new();

    ICollection<IArDocgroup> IArDescript.ArDocgroups { get => new CollectionAdapter<ArDocgroup, IArDocgroup>(ArDocgroups); set => ArDocgroups = value?.Cast<ArDocgroup>().ToList(); }

    [Display(Name = "ArDescript_IsMultiline_name", ResourceType = typeof(Resources))]
    public long? IsMultiline { get; set; }

    [Display(Name = "ArDescript_UiReadonly_name", ResourceType = typeof(Resources))]
    public long? UiReadonly { get; set; }
}
