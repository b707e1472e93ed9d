using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRefAccessCard : IKeyedEntity
{
}

internal class RefAccessCard : KeyedEntity, IRefAccessCard
{
}
