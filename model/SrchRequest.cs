using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISrchRequest : IKeyedEntity
{
    long? IsnRequest { get; set; }
}

internal class SrchRequest : KeyedEntity, ISrchRequest
{
    public long? IsnRequest { get; set; }
}
