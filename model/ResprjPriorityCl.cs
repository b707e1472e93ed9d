using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IResprjPriorityCl : IKeyedEntity
{
}

internal class ResprjPriorityCl : KeyedEntity, IResprjPriorityCl
{
}
