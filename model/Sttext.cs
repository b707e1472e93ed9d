using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISttext : IKeyedEntity
{
    long? IsnSttext { get; set; }

    long? IsnSttextList { get; set; }

    long? Weight { get; set; }

    ISttextList SttextList { get; set; }
}

internal class Sttext : KeyedEntity, ISttext
{
    [Key]
    public long? IsnSttext { get; set; }

    public long? IsnSttextList { get; set; }

    public long? Weight { get; set; }

    [ForeignKey(nameof(IsnSttextList))]
    public SttextList SttextList { get; set; }

    ISttextList ISttext.SttextList { get => SttextList; set => SttextList = (SttextList)value; }
}
