using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ICitstatusCl : IKeyedEntity
{
}

internal class CitstatusCl : KeyedEntity, ICitstatusCl
{
}
