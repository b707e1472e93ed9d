using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IObjTemplate : IKeyedEntity
{
    long? IsnObjTemplate { get; set; }
}

internal class ObjTemplate : KeyedEntity, IObjTemplate
{
    [Key]
    public long? IsnObjTemplate { get; set; }
}
