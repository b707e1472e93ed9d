using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDosNumcreation : IKeyedEntity
{
}

public class DosNumcreation : KeyedEntity, IDosNumcreation
{
}
