using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IResprjStatusCl : IKeyedEntity
{
}

public class ResprjStatusCl : KeyedEntity, IResprjStatusCl
{
}
