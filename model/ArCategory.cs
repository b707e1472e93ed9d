using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IArCategory : IKeyedEntity
{
}

public class ArCategory : KeyedEntity, IArCategory
{
}
