using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ICitizenEmail : IKeyedEntity
{
}

public class CitizenEmail : KeyedEntity, ICitizenEmail
{
}
