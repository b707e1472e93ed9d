using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IMedoNodeCl : IKeyedEntity
{
}

internal class MedoNodeCl : KeyedEntity, IMedoNodeCl
{
}
