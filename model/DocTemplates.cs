using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDocTemplates : IKeyedEntity
{
}

public class DocTemplates : KeyedEntity, IDocTemplates
{
}
