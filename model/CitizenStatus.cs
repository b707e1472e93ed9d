using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ICitizenStatus : IKeyedEntity
{
    long? IsnCitStat { get; set; }

    long? InsWho { get; set; }

    long? UpdWho { get; set; }
}

internal class CitizenStatus : KeyedEntity, ICitizenStatus
{
    public long? IsnCitStat { get; set; }

    public long? InsWho { get; set; }

    public long? UpdWho { get; set; }
}
