using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ICitizenStatus : IKeyedEntity
{
}

internal class CitizenStatus : KeyedEntity, ICitizenStatus
{
}
