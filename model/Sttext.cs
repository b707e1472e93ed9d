/*
 * Maps an Sttext row keyed by IsnSttext that belongs to an SttextList through IsnSttextList, with
 * a Weight column.
 */
using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Briraria.Delo.Platform.Storage.Model.Properties;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISttext : IKeyedEntity
{
    long? IsnSttext { get; set; }

    long? IsnSttextList { get; set; }

    long? Weight { get; set; }

    ISttextList SttextList { get; set; }
}

[Display(Name = "Sttext_name", ResourceType = typeof(Resources))]
internal class Sttext : KeyedEntity, ISttext
{
    [Display(Name = "Sttext_IsnSttext_name", ResourceType = typeof(Resources))]
    [Key]
    public long? IsnSttext { get; set; }

    [Display(Name = "Sttext_IsnSttextList_name", ResourceType = typeof(Resources))]
    public long? IsnSttextList { get; set; }

    [Display(Name = "Sttext_Weight_name", ResourceType = typeof(Resources))]
    public long? Weight { get; set; }

    /// <summary>
    /// IsnSttextList carries the SttextList key, and a null value leaves the row without a list.
    /// </summary>
    [ForeignKey(nameof(IsnSttextList))]
    public SttextList SttextList { get; set; }

    /// <summary>
    /// A null value passes the cast, but an ISttextList that is not of type SttextList throws
    /// InvalidCastException.
    /// </summary>
    ISttextList ISttext.SttextList { get => SttextList; set => SttextList = (SttextList)value; }
}
