using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDocDefaultValue : IKeyedEntity
{
}

public class DocDefaultValue : KeyedEntity, IDocDefaultValue
{
}
