using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDgFileCategory : IKeyedEntity
{
}

public class DgFileCategory : KeyedEntity, IDgFileCategory
{
}
