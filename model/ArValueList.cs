using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IArValueList : IKeyedEntity
{
    long? IsnArValueList { get; set; }

    long? IsnArDescript { get; set; }

    string Value { get; set; }
}

internal class ArValueList : KeyedEntity, IArValueList
{
    [Key]
    public long? IsnArValueList { get; set; }

    public long? IsnArDescript { get; set; }

    public string Value { get; set; }
}
