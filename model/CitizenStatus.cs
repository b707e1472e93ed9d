using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ICitizenStatus : IKeyedEntity
{
}

public class CitizenStatus : KeyedEntity, ICitizenStatus
{
}
