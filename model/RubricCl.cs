using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IRubricCl : IKeyedEntity
{
}

internal class RubricCl : KeyedEntity, IRubricCl
{
}
