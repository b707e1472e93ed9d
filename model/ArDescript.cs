using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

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
}

internal class ArDescript : KeyedEntity, IArDescript
{
    [Key]
    public long? IsnArDescript { get; set; }

    public string Owner { get; set; }

    public string ApiName { get; set; }

    public string GqlApiName { get; set; }

    public string UiName { get; set; }

    public string ArType { get; set; }

    public long? UseListFlag { get; set; }

    public decimal? MinVal { get; set; }

    public decimal? MaxVal { get; set; }

    [ForeignKey("IsnArDescript")]
    public List<ArValueList> ArValueLists { get; set; } = new();

    ICollection<IArValueList> IArDescript.ArValueLists { get => new CollectionAdapter<ArValueList, IArValueList>(ArValueLists); set => ArValueLists = value?.Cast<ArValueList>().ToList(); }

    public long? MaxLen { get; set; }

    public long? ArPrecision { get; set; }

    public string Status { get; set; }

    public long? NoCopy { get; set; }
}
