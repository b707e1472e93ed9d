using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ICaCategory : IKeyedEntity
{
}

internal class CaCategory : KeyedEntity, ICaCategory
{
}
