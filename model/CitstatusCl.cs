using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ICitstatusCl : IKeyedEntity
{
}

public class CitstatusCl : KeyedEntity, ICitstatusCl
{
}
