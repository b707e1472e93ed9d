using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IDocTemplates : IKeyedEntity
{
}

internal class DocTemplates : KeyedEntity, IDocTemplates
{
}
