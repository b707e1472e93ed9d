using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISevParticipant : IKeyedEntity
{
    long? IsnLclassif { get; set; }
}

internal class SevParticipant : KeyedEntity, ISevParticipant
{
    public long? IsnLclassif { get; set; }
}
