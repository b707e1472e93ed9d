using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDgFileCategory : IKeyedEntity
{
}

internal class DgFileCategory : KeyedEntity, IDgFileCategory
{
}
