using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IResprjStatusCl : IKeyedEntity
{
}

internal class ResprjStatusCl : KeyedEntity, IResprjStatusCl
{
}
