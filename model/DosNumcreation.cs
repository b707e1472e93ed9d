using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDosNumcreation : IKeyedEntity
{
}

internal class DosNumcreation : KeyedEntity, IDosNumcreation
{
}
