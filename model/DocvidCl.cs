using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDocvidCl : IKeyedEntity
{
}

internal class DocvidCl : KeyedEntity, IDocvidCl
{
}
