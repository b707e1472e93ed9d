using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IArClsField : IKeyedEntity
{
    long? IsnField { get; set; }

    long? IsnClsObject { get; set; }
}

internal class ArClsField : KeyedEntity, IArClsField
{
    public long? IsnField { get; set; }

    public long? IsnClsObject { get; set; }
}
