using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IArCategory : IKeyedEntity
{
}

internal class ArCategory : KeyedEntity, IArCategory
{
}
