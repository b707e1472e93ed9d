using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDosStatusCl : IKeyedEntity
{
}

internal class DosStatusCl : KeyedEntity, IDosStatusCl
{
}
