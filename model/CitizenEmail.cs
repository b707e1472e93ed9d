using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ICitizenEmail : IKeyedEntity
{
}

internal class CitizenEmail : KeyedEntity, ICitizenEmail
{
}
