using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDocDefaultValue : IKeyedEntity
{
}

internal class DocDefaultValue : KeyedEntity, IDocDefaultValue
{
}
