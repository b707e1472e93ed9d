using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDosStatusCl : IKeyedEntity
{
}

public class DosStatusCl : KeyedEntity, IDosStatusCl
{
}
