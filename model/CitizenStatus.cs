using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ICitizenStatus : IKeyedEntity
{
    long? IsnCitStat { get; set; }
}

internal class CitizenStatus : KeyedEntity, ICitizenStatus
{
    public long? IsnCitStat { get; set; }
}
