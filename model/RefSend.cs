using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefSend : IKeyedEntity
{
    long? IsnRefDoc { get; set; }
}

internal class RefSend : KeyedEntity, IRefSend
{
    public long? IsnRefDoc { get; set; }
}
